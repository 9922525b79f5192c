using System.Security.Claims;
using Solo.Butler.Common.Models;

namespace Solo.Butler.Common.Jwt;

/// <summary>
/// Reads identity data from a JWT string passed in by the caller.
/// </summary>
public interface IJwtIdentityProvider
{
    /// <summary>
    /// Получить информацию из токена
    /// </summary>
    Solo.Butler.Common.Models.TokenIdentityInfo Get(string jwt);
}
