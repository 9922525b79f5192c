/*
 * Builds identity info from a token's claims after validating it through the injected validation
 * service with lifetime checks turned off, so an expired but otherwise valid token still yields
 * identity info. A token that fails validation gives null.
 */
using Solo.Butler.Common.Models;
using Solo.Butler.Authorization.Models;

using System;
using System.Linq;
using System.Security.Claims;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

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
        
        // Each single-valued claim must be present and parseable: a missing claim, a non-GUID user
        // id or an unknown account type name throws here instead of returning null.
        return new TokenIdentityInfo
        {
            Id = Guid.Parse(claimsPrincipal.FindFirst(Claims.UserId)!.Value),
            Username = claimsPrincipal.FindFirst(ClaimTypes.NameIdentifier)!.Value,
            Email = claimsPrincipal.FindFirst(ClaimTypes.Email)!.Value,
            LoginProvider = claimsPrincipal.FindFirst(Claims.LoginProvider)!.Value,
            AccountType = Enum.Parse<AccountType>(claimsPrincipal.FindFirst(Claims.AccountType)!.Value),
            Roles = claimsPrincipal
                .FindAll(ClaimTypes.Role)
                .Select(x => x.Value)
                .ToArray()
        };
    }
}
