/*
 * Supplies a service-account JWT that is kept in memory and reused across calls. GetAsync
 * serializes callers behind a process-wide semaphore. It reads the cached token, or logs in on a
 * cache miss, then checks the token's principal and remaining lifetime. A token that fails the
 * check is refreshed, and a failed refresh falls back to a fresh login. Whatever token results is
 * written back to the cache before it is returned.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Authentication;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Common.Jwt;
using Solo.Butler.Common.Time;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using Solo.Butler.Options;

namespace Solo.Butler.Authorization.SystemAccounts;

internal sealed class SystemTokenProvider : ISystemTokenProvider
{
    /// <summary>
    /// Static, so every instance in the process shares one permit, and only one lookup, refresh or
    /// login runs at a time.
    /// </summary>
    private static readonly SemaphoreSlim Lock = new(1, 1);

    private readonly ButlerOptions _butlerOptions;
    private readonly IMemoryCache _cache;
    private readonly ILogger<SystemTokenProvider> _logger;
    private readonly IJwtValidationService _jwtValidationService;
    private readonly ISystemTime _systemTime;
    private readonly HttpClient _httpClient;
    private const string CacheTokenKey = "SSO_CurrentAccountToken";

    public SystemTokenProvider(
        ButlerOptions butlerOptions,
        IMemoryCache cache,
        ILogger<SystemTokenProvider> logger,
        IJwtValidationService jwtValidationService,
        ISystemTime systemTime,
        HttpClient httpClient)
    {
        _butlerOptions = butlerOptions;
        _cache = cache;
        _logger = logger;
        _jwtValidationService = jwtValidationService;
        _systemTime = systemTime;
        _httpClient = httpClient;
    }

    public async Task<string> GetAsync(CancellationToken ct = default)
    {
        // Checked before taking the lock, so missing credentials fail immediately without queueing
        // behind other callers.
        if (_butlerOptions.ServiceAccountCredentials == null)
        {
            throw new ButlerPackageException("Service account credentials not specified");
        }
        // Awaited outside the try block: if the wait is cancelled, no permit was taken, and the
        // finally block must not release one.
        await Lock.WaitAsync(ct);
        try
        {
            // On a miss the factory logs in, so the first call always performs a login.
            var token = await _cache.GetOrCreateAsync(
                CacheTokenKey,
                async _ => await LoginAsync(ct));

            var principal = _jwtValidationService.GetPrincipalFromValidToken(token, true);
            // A null principal or a remaining lifetime of one minute or less triggers renewal. For
            // example, a token with 30 seconds left is refreshed, while one with 5 minutes left is
            // reused as is.
            if (principal == null || principal.GetRemainingLifetime(_systemTime.Now) <= TimeSpan.FromMinutes(1))
            {
                token = await RefreshTokenWithFallbackAsync(token, ct);
            }

            // Stored without an expiration, so the entry persists until a later call overwrites
            // it; expiry is handled only by the lifetime check above.
            _cache.Set(CacheTokenKey, token);

            return token;
        }
        finally
        {
            Lock.Release();
        }
    }

    private async Task<string> RefreshTokenWithFallbackAsync(string token,
        CancellationToken ct)
    {
        try
        {
            return await RefreshTokenAsync(token, ct);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to refresh system account token. Fallback to login");

            return await LoginAsync(ct);
        }
    }

    private async Task<string> RefreshTokenAsync(
        string token,
        CancellationToken ct)
    {
        using var response = await _httpClient
            .PostAsJsonAsync(
                Common.WellKnown.Routes.Services.Account.RefreshToken,
                new RefreshTokenRequest
                {
                    Token = token
                },
                ct);

        var refreshResult = await response.ReadAsResultAsync<RefreshTokenResponse>(ct);

        // A failed result is turned into an exception so the caller's catch block can switch to
        // the login path.
        if (refreshResult.Failed)
        {
            throw new ButlerPackageException("Failed to refresh token");
        }

        return refreshResult.Value.Token;
    }

    private async Task<string> LoginAsync(
        CancellationToken ct)
    {
        using var response = await _httpClient
            .PostAsJsonAsync(
                Common.WellKnown.Routes.Services.Account.Login,
                new AuthenticationRequest
                {
                    Login = _butlerOptions.ServiceAccountCredentials.Login,
                    Password = _butlerOptions.ServiceAccountCredentials.Password
                },
                ct);

        var loginResult = await response.ReadAsResultAsync<TokenResponse>(ct);
        // Failure here raises AuthenticationException, which includes the server's error message.
        if (loginResult.Failed)
        {
            throw new AuthenticationException(
                $"Ошибка аутентификации сервисной учетной записи: {loginResult.Error.Value.Message}");
        }

        return loginResult.Value.Jwt;
    }
}
