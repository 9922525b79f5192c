namespace Solo.Butler.Api;

using Authorization.SystemAccounts;
using Extensions;

/// <summary>
/// Abstract base class for API client operations.
/// </summary>
internal abstract class ApiClient
{
    private readonly HttpClient httpClient;
    private readonly ISystemTokenProvider tokenProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApiClient"/> class.
    /// </summary>
    /// <param name="httpClient">
    /// The <see cref="HttpClient"/> instance to use for API requests.
    /// </param>
    /// <param name="tokenProvider">
    /// The <see cref="ISystemTokenProvider"/> instance to use for obtaining system tokens.
    /// </param>
    protected ApiClient(HttpClient httpClient, ISystemTokenProvider tokenProvider)
    {
        this.httpClient = httpClient;
        this.tokenProvider = tokenProvider;
    }

    /// <summary>
    /// Gets an <see cref="HttpClient"/> instance with authentication headers configured.
    /// </summary>
    /// <returns>A task that returns an <see cref="HttpClient"/> instance with authentication headers.</returns>
    protected async Task<HttpClient> GetHttpClientAsync()
    {
        // The token is fetched on every call with no cancellation, so a slow token provider blocks
        // the caller without a way to abort.
        var token = await this.tokenProvider.GetAsync(default);
        var headers = this.httpClient.DefaultRequestHeaders;
        // Cookies are written into DefaultRequestHeaders, which every request on this shared
        // client carries, so they apply beyond the request that triggered this call.
        headers.AddAuthorizationCookies(this.httpClient.BaseAddress, new Common.AuthorizationContext { Token = token }, null);

        // The same client instance is returned each time, so callers must not dispose it.
        return this.httpClient;
    }
}
