namespace Solo.Butler.Api;

using System.Net.Http.Headers;
using Authorization.SystemAccounts;
using Extensions;

/// <summary>
/// HTTP message handler for attaching Butler service system token to butler API requests.
/// </summary>
public sealed class ButlerServiceAuthHandler : DelegatingHandler
{
    private readonly ISystemTokenProvider provider;

    /// <summary>
    /// Initializes a new instance of the <see cref="ButlerServiceAuthHandler"/> class.
    /// </summary>
    /// <param name="provider">
    /// The <see cref="ISystemTokenProvider"/> instance.
    /// </param>
    public ButlerServiceAuthHandler(ISystemTokenProvider provider)
    {
        this.provider = provider;
    }

    /// <inheritdoc/>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A token is requested per outgoing message, and cancelling the request also cancels the
        // token lookup.
        var token = await this.provider.GetAsync(cancellationToken);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The cookies are scoped to the request URI, so they follow whichever host this particular
        // request targets.
        request.Headers.AddAuthorizationCookies(request.RequestUri, new Common.AuthorizationContext { Token = token }, null);

        // Headers must be set before delegating, because the inner handler sends the request as it
        // stands.
        return await base.SendAsync(request, cancellationToken);
    }
}
