/*
 * Serves the sign-in methods from a memory cache and asks Butler through the user API client only
 * when the entry is missing or older than 15 minutes. A failed response throws
 * AuthenticationException with Butler's message, so the failure reaches the caller.
 */
using System.Security.Authentication;

using Microsoft.Extensions.Caching.Memory;

using Solo.Butler.Api.Identity;

namespace Solo.Butler.Authentication;

/// <inheritdoc />
internal sealed class AuthenticationMethodsProxyProvider : IAuthenticationMethodsProvider
{
	private readonly IMemoryCache _cache;
	private readonly IButlerUserApiClient _userClient;

	/// <inheritdoc cref="AuthenticationMethodsProxyProvider" />
	public AuthenticationMethodsProxyProvider(IMemoryCache cache, IButlerUserApiClient userClient)
	{
		_cache = cache;
		_userClient = userClient;
	}

	private const string CacheKey = "SSO_AuthenticationMethods";
	/// <summary>
	/// Static, so every instance shares it. Holding it around GetOrCreateAsync runs the factory for
	/// one caller at a time, and callers that waited behind a miss find the entry already stored.
	/// </summary>
	private static readonly SemaphoreSlim Lock = new(1, 1);

	/// <inheritdoc />
	public async Task<AuthenticationMethodsResponse> GetAuthenticationMethodsAsync(CancellationToken ct = default)
	{
		await Lock.WaitAsync(ct);

		try
		{
			return (await _cache.GetOrCreateAsync(CacheKey, async entry =>
			{
				var response = await _userClient.GetAuthenticationMethodsAsync(ct);
				if (response.Failed)
				{
					throw new AuthenticationException("Ошибка получения способов входа: " + response.Error.Value.Message);
				}

				entry.SetAbsoluteExpiration(TimeSpan.FromMinutes(15));
				return response.Value;
			}))!;
		}
		finally
		{
			Lock.Release();
		}
	}
}
