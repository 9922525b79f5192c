namespace Solo.Butler.Authorization.IntegrationAccounts;

/// <summary>
/// Провайдер авторизации сервисной учетной записи.
/// </summary>
public interface IIntegrationAuthorizationProvider
{
	/// <summary>
	/// Возвращает токен аутентификации сервисной учетной записи.
	/// </summary>
	Task<string> GetTokenAsync(CancellationToken ct = default);
}
