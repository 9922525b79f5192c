/*
 * Keeps one access token per provider instance and renews it under a semaphore, so concurrent
 * callers never fetch at the same time: the first caller after the renewal time fetches, and the
 * others wait and then reuse that token. Each renewal reads the discovery document again, posts
 * the client credentials as a form with Butler's scope, and takes access_token and expires_in from
 * the JSON reply.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.ConfidentialClient;

/// <summary>
/// Gets a token by the OAuth2 client-credentials grant from the token endpoint that the
/// authority's discovery document names, and reuses it until a minute before it expires.
/// </summary>
internal sealed class ClientCredentialsTokenProvider : IClientCredentialsTokenProvider
{
    private static readonly TimeSpan RenewBefore = TimeSpan.FromMinutes(1);

    private readonly SemaphoreSlim _lock = new(1, 1);
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ButlerConfidentialClientOptions _options;
    private string? _token;
    private DateTimeOffset _renewAt;

    public ClientCredentialsTokenProvider(IHttpClientFactory httpClientFactory, IOptions<ButlerConfidentialClientOptions> options)
    {
        _httpClientFactory = httpClientFactory;
        _options = options.Value;
    }

    /// <inheritdoc />
    public async Task<string> GetTokenAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct);
        try
        {
            // A fetch happens when there is no token yet or the renewal time has passed. A request
            // that throws leaves the previous token and renewal time unchanged.
            if (_token is null || DateTimeOffset.UtcNow >= _renewAt)
            {
                // The time is read before the request, so network delay shortens the reuse window
                // rather than lengthening it. For example, a request sent at time T that gets
                // expires_in 3600 is reused until T plus 59 minutes.
                var requestedAt = DateTimeOffset.UtcNow;
                using var response = await RequestTokenAsync(ct);
                _token = response.RootElement.GetProperty("access_token").GetString();
                _renewAt = requestedAt.AddSeconds(response.RootElement.GetProperty("expires_in").GetInt32()) - RenewBefore;
            }

            return _token!;
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<JsonDocument> RequestTokenAsync(CancellationToken ct)
    {
        var http = _httpClientFactory.CreateClient(nameof(ClientCredentialsTokenProvider));

        using var discovery = await http.GetFromJsonAsync<JsonDocument>(
            new Uri(_options.Authority, ".well-known/openid-configuration"), ct);
        var tokenEndpoint = discovery!.RootElement.GetProperty("token_endpoint").GetString();

        using var response = await http.PostAsync(tokenEndpoint, new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = _options.ClientId,
            ["client_secret"] = _options.ClientSecret,
            ["scope"] = M2MConstants.ButlerScope,
        }), ct);
        // A non-success status throws HttpRequestException here, before the body is read.
        response.EnsureSuccessStatusCode();

        return (await response.Content.ReadFromJsonAsync<JsonDocument>(ct))!;
    }
}
