using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.IntegrationAccounts;

/// <summary>
/// Апи клиент для сервисных учетных записей.
/// </summary>
public interface IButlerIntegrationAccountApiClient
{
	/// <summary>
	/// Выполнить аутентификацию пользователя.
	/// </summary>
	/// <remarks>На выходе будет токен для последующих запросов.</remarks>
	Task<ButlerValueResult<string>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default);

	/// <summary>
	/// Выдать новый токен для аутентификации пользователя.
	/// </summary>
	/// <remarks>Метод проводит обновление существующего токена.</remarks>
	Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default);
}
