using System.Security.Claims;

namespace Solo.Butler.Common.Jwt;

/// <summary>
/// Контракт сервиса валидации и объявления токенов
/// </summary>
public interface IJwtValidationService
{
    /// <summary>
    /// Получить данные о пользователе из Jwt-токена, провалидировав его
    /// </summary>
    /// <param name="token">Токен</param>
    /// <param name="validateLifetime"></param>
    ClaimsPrincipal GetPrincipalFromValidToken(string token, bool validateLifetime = true);
}
