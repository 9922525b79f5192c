using Solo.Butler.Api.Common;
using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Services.AuthorizationFlow;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Identity;

/// <summary>
/// Results are wrapped in ButlerResult or ButlerValueResult.
/// </summary>
public interface IButlerUserApiClient
{
    /// <summary>
    /// Получает токен аутентификации по логину и паролю, соответствующим вашему сервису
    /// </summary>
    public Task<ButlerValueResult<TokenResponse>> LoginByCredentialsAsync(
        AuthenticationRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// Совершает вход от имени пользователя в системе. 
    /// </summary>
    /// <remarks>
    /// Типовой кейс - вызов этого метода от имени системного пользователя в случае если на сервисе настроена аутентификация в зависимости от ответа таких методов как:
    /// - GetUserInfoAsync
    /// - NotifyAboutExpiredPassword
    /// - NotifyAboutMismatchFlags
    /// </remarks>
    /// <param name="request">Тело запроса</param>
    [Obsolete("Будет удалено в будущих версиях. Вместо этого указывайте Credentials вашего сервиса в конфиге")]
    public Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(
        AuthenticationRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// Обновление токена аутентификации. 
    /// </summary>
    Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(
        AuthorizationContext userContext,
        CancellationToken ct = default);

    /// <summary>
    /// Обмен авторизационного кода сессии на access token
    /// </summary>
    /// <param name="authorizationCode">Авторизационный код</param>
    Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(
        Guid authorizationCode,
        CancellationToken ct = default);

    /// <summary>
    /// Спровоцировать выход из системы. На текущем сервисе ничего не происходит - вместо этого происходит перенаправление пользователя на поставщика OpenId Connect.
    /// </summary>
    /// <remarks>
    /// Это связано с разницей поведения на клиентских сервера (удалить куки) и провайдере (провести корректный выход из системы)
    /// </remarks>
    /// <param name="userContext">Пользовательский контекст</param>
    Task<ButlerResult> InitiateLogoutAsync(
        AuthorizationContext userContext,
        CancellationToken ct = default);

    /// <summary>
    /// Получить данные о пользователе по идентификатору
    /// </summary>
    /// <param name="userId">Идентификатор пользователя</param>
    Task<ButlerValueResult<Info.UserInfo>> GetUserInfoAsync(Guid userId, CancellationToken ct = default);

    /// <summary>
    /// Отправляет запрос на сброс пароля. Если пользователь с таким Email зарегистрирован, будет отправлено письмо со ссылкой для сброса.
    /// </summary>
    /// <param name="email">Почтовый адрес сотрудника</param>
    /// <returns>Таск с кодом результата</returns>
    Task<ButlerResult> RequestPasswordResetAsync(string email, CancellationToken ct = default);

    /// <summary>
    /// Получить используемый метод аутентификации.
    /// </summary>
    [Obsolete("Используйте GetAuthenticationMethodsAsync для выбора способа входа.")]
    Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default);

    /// <summary>
    /// Получить список разрешенных способов входа.
    /// </summary>
    Task<ButlerValueResult<AuthenticationMethodsResponse>> GetAuthenticationMethodsAsync(
        CancellationToken ct = default);
}
