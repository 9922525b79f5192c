using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.Info;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Identity;

/// <summary>
/// Апи клиент для аутентификации.
/// </summary>
public interface IButlerAuthApiClient
{
	/// <summary>
	/// Возвращает информацию о текущем пользователе.
	/// </summary>
	Task<ButlerValueResult<UserInfo>> GetUserInfoAsync(
		AuthorizationContext authorizationContext,
		CancellationToken ct = default);

	/// <summary>
	/// Выполнить аутентификацию пользователя.
	/// </summary>
	Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default);

	/// <summary>
	/// Выполнить выход пользователя из учетной записи.
	/// </summary>
	Task<ButlerResult> LogoutAsync(AuthorizationContext authorizationContext, CancellationToken ct = default);

	/// <summary>
	/// Обменять временный код авторизации на токен доступа.
	/// </summary>
	Task<ButlerValueResult<Identity.AuthorizationFlow.ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct = default);

	/// <summary>
	/// Выдать новый токен для аутентификации пользователя.
	/// </summary>
	/// <remarks>Метод проводит обновление существующего токена.</remarks>
	Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default);

	/// <summary>
	/// Возвращает тип аутентификации.
	/// </summary>
	Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default);
}
