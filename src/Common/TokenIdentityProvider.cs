/*
 * Validates the token through the injected JWT validation service and maps the resulting
 * principal's claims into identity info. A token the service rejects yields null, while an
 * accepted token must carry every mapped claim.
 */
using Solo.Butler.Authorization.Models;
using Solo.Butler.Common.Models;
using System;
using System.Linq;
using System.Security.Claims;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Common
{
    internal sealed class TokenIdentityProvider : ITokenIdentityProvider
    {
        private readonly Jwt.IJwtValidationService jwtService;

        public TokenIdentityProvider(Jwt.IJwtValidationService jwtValidationService)
        {
            jwtService = jwtValidationService;
        }

        public TokenIdentityInfo? ExtractInfo(string jwt)
        {
            ClaimsPrincipal? principal = jwtService.GetPrincipalFromValidToken(jwt, false);

            if (principal == null)
                return null;

            // A missing claim throws on .Value, and a non-GUID user id or an unknown account type
            // name makes its parse throw. Roles is an empty array rather than null when the token
            // has no role claims.
            return new TokenIdentityInfo()
            {
                Id = Guid.Parse(principal.FindFirst(Claims.UserId)!.Value),
                Username = principal.FindFirst(ClaimTypes.NameIdentifier)!.Value,
                Email = principal.FindFirst(ClaimTypes.Email)!.Value,
                LoginProvider = principal.FindFirst(Claims.LoginProvider)!.Value,
                AccountType = Enum.Parse<AccountType>(principal.FindFirst(Claims.AccountType)!.Value),
                Roles = principal.FindAll(ClaimTypes.Role).Select(x => x.Value).ToArray()
            };
        }
    }
}
