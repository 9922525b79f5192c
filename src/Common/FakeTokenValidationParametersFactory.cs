using Microsoft.IdentityModel.Tokens;

namespace Solo.Butler.Common;

/// <summary>
/// Фабрика параметров валидации токенов, отключающая все проверки.
/// </summary>
public sealed class FakeTokenValidationParametersFactory : ITokenValidationParametersFactory
{
    /// <summary>
    /// Создает параметры валидации, отключающие все проверки.
    /// </summary>
    /// <param name="validateLifetime">Не используется.</param>
    /// <param name="validateAudience">Не используется.</param>
    public TokenValidationParameters Create(bool validateLifetime = true, bool validateAudience = true)
    {
        // Validator callbacks and the signing key are also cleared, so no custom audience or
        // lifetime check runs and unsigned tokens without expiry are accepted.
        return new TokenValidationParameters
        {
            ValidateLifetime = false,
            ValidateAudience = false,
            AudienceValidator = null,
            LifetimeValidator = null,
            ValidateIssuer = false,
            IssuerSigningKey = null,
            RequireSignedTokens = false,
            RequireExpirationTime = false,
        };
    }
}
