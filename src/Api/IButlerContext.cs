using Solo.Butler.Api.Identity;
using Solo.Butler.Api.Services;
using Solo.Butler.Api.SystemAccounts;
using Solo.Butler.Common.Jwt;
using Solo.Butler.Options;

namespace Solo.Butler.Api;

/// <summary>
/// Контракт для взаимодействия клиентского приложения с SDK. Используется при внедрении зависимостей в клиентах SDK
/// </summary>
public interface IButlerContext
{
    /// <summary>
    /// Методы для доступа к временным учетным записям. Используется в ButlerTracer, когда сервис не имеет Client Credentials
    /// </summary>
    IButlerSystemAccountApiClient Account { get; }
    
    /// <summary>
    /// Методы межсервисного взаимодействия
    /// </summary>
    IButlerServicesApiClient Service { get; }
    
    /// <summary>
    /// Методы аутентификации пользователей
    /// </summary>
    IButlerUserApiClient User { get; }
    
    /// <summary>
    /// Поставщик данных о пользователе внутри токена
    /// </summary>
    IJwtIdentityProvider IdentityProvider { get; }

    /// <summary>
    /// Only the options object is exposed here. Its members are defined elsewhere.
    /// </summary>
    ButlerOptions Options { get; }
}
