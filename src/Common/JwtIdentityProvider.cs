using Solo.Butler.Common.Models;
using Solo.Butler.Authorization.Models;

using System;
using System.Linq;

namespace Solo.Butler.Common;

internal sealed class JwtIdentityProvider: Jwt.IJwtIdentityProvider
{
    private Jwt.IJwtValidationService _jwtValidationService;
  
    public JwtIdentityProvider(Jwt.IJwtValidationService jwtValidationService)
    {
        _jwtValidationService = jwtValidationService;
    }
    
    public TokenIdentityInfo? Get(string jwt)
    {
        var claimsPrincipal = _jwtValidationService.GetPrincipalFromValidToken(jwt, false);
        if (claimsPrincipal == null)
            return null;
        
        return new TokenIdentityInfo
        {
            Id = Guid.Parse(claimsPrincipal.FindFirst("user_id")!.Value),
            Username = claimsPrincipal.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier")!.Value,
            Email = claimsPrincipal.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")!.Value,
            LoginProvider = claimsPrincipal.FindFirst("login_provider")!.Value,
            AccountType = Enum.Parse<AccountType>(claimsPrincipal.FindFirst("account_type")!.Value),
            Roles = claimsPrincipal
                .FindAll("http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
                .Select(x => x.Value)
                .ToArray()
        };
    }
}
