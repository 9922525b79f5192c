namespace Solo.Butler.Api.Identity.AuthorizationFlow;

/// <summary>
/// Возвращает обменянные коды авторизации на токен.
/// </summary>
public sealed class ExchangeAuthorizationCodeResponse
{
	/// <summary>
	/// Токен для аутентификации пользователя.
	/// </summary>
	public required string Token { get; init; }
}
