/*
 * Calls the identity service over HTTP. It fetches the public key once and keeps it in the memory
 * cache, exchanges a refresh token for a new token response, and posts a logout that carries the
 * caller's authorization cookies. A failed public-key fetch is logged as critical and rethrown.
 * Refresh failures come back as null.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Extensions;

namespace Solo.Butler.Api.Identity;

internal sealed class ButlerAuthApiClient
    (HttpClient httpClient, IMemoryCache cache, ILogger<ButlerAuthApiClient> logger)
{
    public async Task<string?> GetPublicKeyAsync(CancellationToken ct = default)
    {
    #pragma warning disable CA2025
        try
        {
            // The cache key is also the relative request path. The first call fetches and stores
            // the key; later calls return the cached string without a request.
            return await cache.GetOrCreateAsync(
                "api/services/v1/publicKey",
                async entry =>
                {
                    using var response = await httpClient.GetAsync(entry.Key.ToString(), ct);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync(ct);
                });
        }
        catch (HttpRequestException e)
        {
            logger.LogCritical("{error}: {exception}", ContractResources.PublicKeyError, e);
            throw;
        }
    #pragma warning restore CA2025
    }

    public async Task<RefreshTokenResponse?> RefreshTokenAsync(string token, CancellationToken ct = default)
    {
        var refreshRequest = new RefreshTokenRequest { Token = token };
        using var response = await httpClient.PostAsJsonAsync("api/site/v1/user/refreshToken", refreshRequest, ct);
        // Any status other than 200, including other 2xx codes, returns null instead of throwing.
        return response.StatusCode is HttpStatusCode.OK
            ? await response.Content.ReadFromJsonAsync<RefreshTokenResponse>(ct)
            : null;
    }

    public async Task LogoutAsync(AuthorizationContext authorizationContext, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/site/v1/user/logout");
        request.Headers.AddAuthorizationCookies(httpClient.BaseAddress, authorizationContext);
        using var response = await httpClient.SendAsync(request, ct);
        // Unlike refresh, a non-success logout throws HttpRequestException to the caller.
        response.EnsureSuccessStatusCode();
    }
}
