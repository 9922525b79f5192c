/*
 * Validates a JWT against the given parameters and accepts it only if its header algorithm is
 * RS256. The constructor builds two parameter sets once: the reference set and a clone with
 * lifetime checking off, and each call picks one through validateLifetime. Any validation failure,
 * or any other algorithm, yields null instead of an exception.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Solo.Butler.Common;

internal sealed class JwtValidationService: Jwt.IJwtValidationService
{
    private readonly TokenValidationParameters _defaultParameters;

    private readonly TokenValidationParameters _noLifetimeValidationParameters;

    public ClaimsPrincipal? GetPrincipalFromValidToken(string token, bool validateLifetime = true)
    {
        var handler = new JwtSecurityTokenHandler();

        TokenValidationParameters validationParameters = validateLifetime
            ? _defaultParameters
            : _noLifetimeValidationParameters;

        try
        {
            // Any validation failure throws here, and the catch below turns it into null.
            var principal = handler.ValidateToken(token, validationParameters, out SecurityToken validatedToken);

            return IsJwtWithValidSecurityAlgorithm(validatedToken) ? principal : null;
        }
        catch
        {
            return null;
        }
    }

    private static bool IsJwtWithValidSecurityAlgorithm(SecurityToken validatedToken)
    {
        return (validatedToken is JwtSecurityToken jwtSecurityToken) &&
               jwtSecurityToken.Header.Alg.Equals(SecurityAlgorithms.RsaSha256, StringComparison.InvariantCultureIgnoreCase);
    }
    
    public JwtValidationService(TokenValidationParameters referenceParameters)
    {
        _defaultParameters = referenceParameters;
        
        // Cloning keeps the change on the next line off the caller's reference parameters.
        _noLifetimeValidationParameters = referenceParameters.Clone();
        _noLifetimeValidationParameters.ValidateLifetime = false;
    }
}
