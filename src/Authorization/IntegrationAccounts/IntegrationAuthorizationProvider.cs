/*
 * Supplies a token for the integration account: it logs in with the configured credentials on
 * first use and keeps the token in the memory cache. Under a static semaphore, each call validates
 * the cached token. If the token is invalid or has a minute or less left, it is refreshed, with a
 * fresh login when refresh fails, and the result is written back to the cache. A failed login
 * raises AuthenticationException. With UseFakes set, it returns an empty string without touching
 * the cache or the API.
 */
using System.Security.Authentication;

using Microsoft.Extensions.Caching.Memory;

using Solo.Butler.Api.IntegrationAccounts;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Common;
using Solo.Butler.Common.Time;
using Solo.Butler.Extensions;
using Solo.Butler.Options;

namespace Solo.Butler.Authorization.IntegrationAccounts;

/// <inheritdoc />
internal sealed class IntegrationAuthorizationProvider : IIntegrationAuthorizationProvider
{
	private readonly ButlerOptions _butlerOptions;
	private readonly IMemoryCache _cache;
	private readonly IJwtValidationService _jwtValidationService;
	private readonly ISystemTime _systemTime;
	private readonly IButlerIntegrationAccountApiClient _apiClient;

	/// <inheritdoc cref="IntegrationAuthorizationProvider" />
	public IntegrationAuthorizationProvider(
		ButlerOptions butlerOptions,
		IMemoryCache cache,
		IJwtValidationService jwtValidationService,
		ISystemTime systemTime,
		IButlerIntegrationAccountApiClient apiClient)
	{
		_butlerOptions = butlerOptions;
		_cache = cache;
		_jwtValidationService = jwtValidationService;
		_systemTime = systemTime;
		_apiClient = apiClient;
	}

	/// <summary>
	/// The lock is static, so all instances share it and concurrent callers never log in or refresh
	/// at the same time.
	/// </summary>
	private static readonly SemaphoreSlim Lock = new(1, 1);

	private const string CacheTokenKey = "SSO_InegrationAccountToken";

	/// <inheritdoc />
	public async Task<string> GetTokenAsync(CancellationToken ct = default)
	{
		if (_butlerOptions.UseFakes)
		{
			return string.Empty;
		}

		await Lock.WaitAsync(ct);

		try
		{
			var token = await _cache.GetOrCreateAsync(CacheTokenKey, async _ =>
			{
				return await LoginAsync(ct);
			});

			var principal = _jwtValidationService.GetPrincipalFromValidToken(token!, true);
			// For example, a token with 50 seconds left is refreshed, while one with 2 minutes
			// left is returned as is. A null principal from a token that fails validation also
			// forces a refresh.
			if (principal == null || principal.GetRemainingLifetime(_systemTime.Now) <= TimeSpan.FromMinutes(1))
			{
				token = await RefreshTokenWithFallbackAsync(token!, ct);
			}

			// The entry is set with no expiration options, so it stays until it is evicted or
			// overwritten. Instead, validity is checked on every call.
			_cache.Set(CacheTokenKey, token);
			return token!;
		}
		finally
		{
			Lock.Release();
		}
	}

	private async Task<string> RefreshTokenWithFallbackAsync(string token, CancellationToken ct)
	{
		var response = await _apiClient.RefreshTokenAsync(token, ct);
		// Any refresh failure, not only expiry, leads to a full login, which throws if it fails
		// too.
		if (response.Failed)
		{
			//токен истек или был отозван
			return await LoginAsync(ct);
		}

		return response.Value.Token;
	}

	private async Task<string> LoginAsync(CancellationToken ct)
	{
		var request = new AuthenticationRequest()
		{
			Login = _butlerOptions.IntegrationAccountCredentials.Login,
			Password = _butlerOptions.IntegrationAccountCredentials.Password,
		};

		var result = await _apiClient.LoginAsync(request, ct);
		if (result.Failed)
		{
			throw new AuthenticationException("Ошибка аутентификации сервисной учетной записи: " + result.Error.Value.Message);
		}

		return result.Value!;
	}
}
