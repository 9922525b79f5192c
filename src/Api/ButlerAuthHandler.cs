using System.Net.Http.Headers;
using Solo.Butler.ConfidentialClient;

namespace Solo.Butler.Api;

/// <summary>
/// HTTP message handler that adds the confidential client's token to Butler API requests.
/// </summary>
public sealed class ButlerAuthHandler : DelegatingHandler
{
    private readonly IClientCredentialsTokenProvider? _tokens;

    /// <summary>
    /// Without a client-credentials token provider requests pass on unchanged, and
    /// TransportDetailsProvider picks the public routes.
    /// </summary>
    public ButlerAuthHandler(IClientCredentialsTokenProvider? tokens = null)
    {
        _tokens = tokens;
    }

    /// <inheritdoc/>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (_tokens is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _tokens.GetTokenAsync(cancellationToken));
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
