/*
 * Returns the authentication type reported by the auth API and keeps it in the memory cache under
 * a fixed key for fifteen minutes. A static semaphore lets only one caller at a time check the
 * cache. A miss therefore triggers a single API call, while other callers wait and then read the
 * cached value. A failed response raises AuthenticationException.
 */
using System.Security.Authentication;

using Microsoft.Extensions.Caching.Memory;

using Solo.Butler.Api.Identity;

namespace Solo.Butler.Authentication;

/// <inheritdoc />
internal sealed class AuthenticationProxyProvider : IAuthenticationProvider, IAuthenticationTypeProvider
{
	private readonly IMemoryCache _cache;
	private readonly IButlerAuthApiClient _authClient;

	/// <inheritdoc cref="AuthenticationProxyProvider" />
	public AuthenticationProxyProvider(IMemoryCache cache, IButlerAuthApiClient authClient)
	{
		_cache = cache;
		_authClient = authClient;
	}

	private const string CacheKey = "SSO_AuthenticationType";
	private static readonly SemaphoreSlim Lock = new(1, 1);

	/// <inheritdoc />
	public async Task<string> GetAuthenticationTypeAsync(CancellationToken ct = default)
	{
		// The semaphore is static, so it serializes callers across every instance. WaitAsync
		// throws OperationCanceledException if ct is cancelled while waiting, before the lock is
		// taken.
		await Lock.WaitAsync(ct);

		try
		{
			return await GetOrCreateAsync(ct);
		}
		finally
		{
			Lock.Release();
		}
	}

	private async Task<string> GetOrCreateAsync(CancellationToken ct)
	{
		return await _cache.GetOrCreateAsync(CacheKey, async entry =>
		{
			var response = await _authClient.GetAuthenticationTypeAsync(ct);
			if (response.Failed)
			{
				throw new AuthenticationException("Ошибка получения типа аутентификации: " + response.Error.Value.Message);
			}

			// The expiry is absolute: 15 minutes after the fetch, the next call asks the API again
			// no matter how often the value was read.
			entry.SetAbsoluteExpiration(TimeSpan.FromMinutes(15));
			return response.Value;
		});
	}
}
