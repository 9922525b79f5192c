namespace Solo.Butler.Api.Services.AuthorizationFlow;


/// <summary>
/// Запрос на создание токена доступа.
/// </summary>
public sealed class ExchangeAuthorizationCodeRequest
{
    /// <summary>
    /// Код авторизации, ранее полученный посредством встречи аутентификации приложения-клиента.
    /// </summary>
    public required Guid AuthorizationCode { get; set; }
}
