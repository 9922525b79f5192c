using System.Collections.Concurrent;

using Solo.Butler.Api.Identity;
using Solo.Butler.Api.Identity.RefreshTokens;

namespace Solo.Butler.Authentication;

/// <summary>
/// Runs one refresh at a time for each token: concurrent requests that carry the same expired
/// token share the result of a single call to Butler.
/// </summary>
internal sealed class UserTokenRefreshCoordinator
{
	private readonly ConcurrentDictionary<string, Lazy<Task<RefreshTokenResponse?>>> _refreshes = new();
	private readonly IButlerAuthApiClient _authClient;

	public UserTokenRefreshCoordinator(IButlerAuthApiClient authClient)
	{
		_authClient = authClient;
	}

	/// <summary>
	/// The renewed token, or null when Butler declines to renew it.
	/// </summary>
	public async Task<RefreshTokenResponse?> RefreshAsync(string token)
	{
		var refresh = _refreshes.GetOrAdd(token, t => new(() => RefreshOnceAsync(t)));
		try
		{
			return await refresh.Value;
		}
		finally
		{
			_refreshes.TryRemove(new(token, refresh));
		}
	}

	private async Task<RefreshTokenResponse?> RefreshOnceAsync(string token)
	{
		var result = await _authClient.RefreshTokenAsync(token);
		return result.Succeeded ? result.Value : null;
	}
}
