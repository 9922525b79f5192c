/*
 * Contract for validating a token and returning its claims principal, or null.
 */
using System.Security.Claims;

namespace Solo.Butler.Common;

public interface IJwtValidationService
{
    ClaimsPrincipal? GetPrincipalFromValidToken(string token, bool validateLifetime = true);
}
