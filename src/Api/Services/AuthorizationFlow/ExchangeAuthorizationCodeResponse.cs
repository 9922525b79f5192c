namespace Solo.Butler.Api.Services.AuthorizationFlow;


/// <summary>
/// Ответ с токеном доступа
/// </summary>
public sealed class ExchangeAuthorizationCodeResponse
{
    /// <summary>
    /// токен доступа
    /// </summary>
    public required string Token { get; init; } 
}
