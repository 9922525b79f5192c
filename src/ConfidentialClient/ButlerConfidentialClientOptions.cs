namespace Solo.Butler.ConfidentialClient;

/// <summary>
/// The OAuth2 client of the service at Butler.
/// </summary>
public sealed class ButlerConfidentialClientOptions
{
    /// <summary>
    /// Butler's address; its discovery document names the token endpoint.
    /// </summary>
    public Uri Authority { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
}
