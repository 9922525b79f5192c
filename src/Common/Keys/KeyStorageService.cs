/*
 * Provides the public key and caches it in memory, using the public-key route string as the cache
 * key. On a miss, it reads the key from the file at PublicKeyPath or, when no path is set, asks
 * the services API. Any exception is logged as critical and rethrown; an empty key file is
 * reported as FileNotFoundException.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Solo.Butler.Api.Services;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Options;

namespace Solo.Butler.Common.Keys;

/// <inheritdoc />
internal sealed class KeyStorageService : IButlerKeyStorageService
{
	private readonly ButlerOptions _options;
	private readonly IMemoryCache _cache;
	private readonly IButlerServicesApiClient _apiClient;
	private readonly ILogger<KeyStorageService> _logger;

	/// <inheritdoc cref="KeyStorageService" />
	public KeyStorageService(
		ButlerOptions options,
		IMemoryCache cache,
		IButlerServicesApiClient apiClient,
		ILogger<KeyStorageService> logger)
	{
		_options = options;
		_cache = cache;
		_apiClient = apiClient;
		_logger = logger;
	}

	/// <inheritdoc />
	public async Task<string> GetPublicKeyAsync(CancellationToken ct = default)
	{
		try
		{
			// No expiration is set on the entry, so once loaded, the key is reused for as long as
			// the entry stays cached.
			return await _cache.GetOrCreateAsync(
				key: WellKnown.Routes.Public.PublicKey,
				factory: async _ =>
				{
					return await GetPublicKeyInternalAsync(ct);
				});
		}
		catch (FileNotFoundException error)
		{
			// This catch must come before the general one, which would otherwise take the
			// FileNotFoundException and log it with the PublicKeyError text.
			_logger.LogCritical("{error}", error);
			throw;
		}
		catch (Exception error)
		{
			_logger.LogCritical("{error}: {exception}", ContractResources.PublicKeyError, error);
			throw;
		}
	}

	private async Task<string> GetPublicKeyInternalAsync(CancellationToken ct = default)
	{
		// Only a null or empty path selects the API. A whitespace-only path still goes to
		// File.ReadAllTextAsync.
		if (string.IsNullOrEmpty(_options.PublicKeyPath))
		{
			var keyResult = await _apiClient.GetPublicKeyAsync(ct);
			return keyResult.Value.Key;
		}

		var key = await File.ReadAllTextAsync(_options.PublicKeyPath, ct);
		if (string.IsNullOrWhiteSpace(key))
		{
			throw new FileNotFoundException(ContractResources.PublicKeyEmpty);
		}

		return key;
	}
}
