namespace Solo.Butler.Api.Identity.RefreshTokens;

/// <summary>
/// Ответ на <see cref="RefreshTokenRequest"/>.
/// </summary>
public sealed class RefreshTokenResponse
{
	/// <summary>
	/// Токен для аутентификации пользователя.
	/// </summary>
	public required string Token { get; init; }

	/// <summary>
	/// Продолжительность жизни токена.
	/// </summary>
	public required TimeSpan TokenLifetime { get; init; }
}
