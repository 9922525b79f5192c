using System.Buffers.Text;

namespace Solo.Butler.Common;

/// <inheritdoc />
internal sealed class CookieNameProvider : ICookieNameProvider
{
    private readonly ButlerOptions _options;

    public CookieNameProvider(ButlerOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// The service's own cookie, or the common one when no ServiceId is set.
    /// </summary>
    public string GetCurrent()
        => _options.ServiceId is { } serviceId ? Get(serviceId) : WellKnown.CustomCookies.CommonAuthToken;

    /// <summary>
    /// Base64Url of the id's bytes followed by "_authToken", as in CustomCookies.ButlerAuthToken.
    /// </summary>
    public string Get(Guid serviceId) => Base64Url.EncodeToString(serviceId.ToByteArray()) + "_authToken";
}
