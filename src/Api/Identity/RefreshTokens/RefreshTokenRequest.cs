namespace Solo.Butler.Api.Identity.RefreshTokens;

/// <summary>
/// Запрос на обновление токена аутентификации.
/// </summary>
public sealed class RefreshTokenRequest
{
	/// <summary>
	/// Текущий токен аутентификации.
	/// </summary>
	public required string Token { get; init; }
}
