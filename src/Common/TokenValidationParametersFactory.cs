using Microsoft.IdentityModel.Tokens;

namespace Solo.Butler.Common;

/// <summary>
/// Фабрика параметров валидации на основе зарегистрированных параметров.
/// </summary>
internal sealed class TokenValidationParametersFactory : ITokenValidationParametersFactory
{
    private readonly TokenValidationParameters _parameters;

    public TokenValidationParametersFactory(TokenValidationParameters parameters)
    {
        _parameters = parameters;
    }

    /// <summary>
    /// A copy of the registered parameters with the two checks set as asked.
    /// </summary>
    public TokenValidationParameters Create(bool validateLifetime = true, bool validateAudience = true)
    {
        var parameters = _parameters.Clone();
        parameters.ValidateLifetime = validateLifetime;
        parameters.ValidateAudience = validateAudience;
        return parameters;
    }
}
