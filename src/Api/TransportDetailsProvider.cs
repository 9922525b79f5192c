/*
 * Tells the API clients whether to send requests to the obsolete public routes.
 */
using Solo.Butler.ConfidentialClient;
using Solo.Butler.Options;

namespace Solo.Butler.Api;

/// <inheritdoc />
internal sealed class TransportDetailsProvider : ITransportDetailsProvider
{
    private ButlerOptions _options;
    private IClientCredentialsTokenProvider? _tokens;


    public TransportDetailsProvider(ButlerOptions options, IClientCredentialsTokenProvider? tokens = null)
    {
        _options = options;
        _tokens = tokens;
    }


    /// <summary>
    /// True when no client-credentials token provider was given or fakes are on; with a provider
    /// and UseFakes false it returns false.
    /// </summary>
    public bool UseObsolete() => this._tokens is null || this._options.UseFakes;
}
