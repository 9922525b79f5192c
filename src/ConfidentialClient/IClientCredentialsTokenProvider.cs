namespace Solo.Butler.ConfidentialClient;

/// <summary>
/// Hands out the service's OAuth2 client-credentials access token for Butler.
/// </summary>
public interface IClientCredentialsTokenProvider
{
    /// <summary>
    /// A valid access token, fetched anew only shortly before the previous one expires.
    /// </summary>
    Task<string> GetTokenAsync(CancellationToken ct = default);
}
