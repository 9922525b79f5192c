namespace Solo.Butler.Api.Identity.AuthorizationFlow;

/// <summary>
/// Запрос на обмен коды авторизации на токен.
/// </summary>
public sealed class ExchangeAuthorizationCodeRequest
{
	/// <summary>
	/// Код авторизации.
	/// </summary>
	public required Guid AuthorizationCode { get; set; }
}
