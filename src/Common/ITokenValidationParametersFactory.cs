using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace Solo.Butler.Common;

/// <summary>
/// Контракт валидации клиентсткого секрета
/// </summary>
public interface ITokenValidationParametersFactory
{
    /// <summary>
    /// Создать параметры валидации. 
    /// </summary>
    /// <remarks>
    /// Используется в тех случаях, когда на стороне butler-api нужно получить сведения о токене
    /// </remarks>
    /// <param name="validateLifetime">Валидировать время действия</param>
    /// <param name="validateAudience">Валидировать необходимость наличия claims audience (aud)</param>
    /// <returns>Параметры валидации</returns>
    TokenValidationParameters Create(bool validateLifetime = true, bool validateAudience = true);
}
