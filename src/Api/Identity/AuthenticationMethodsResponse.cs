/*
 * Holds the sign-in methods a server reports and, when only a legacy type string arrives, derives
 * the method list from it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solo.Butler.Api.Identity;

/// <summary>
/// Ответ сервера с поддерживаемыми способами входа пользователя.
/// </summary>
public sealed class AuthenticationMethodsResponse
{
    [JsonConstructor]
    public AuthenticationMethodsResponse(
        string[]? methods = null,
        string? legacyType = null,
        OpenIdConnectProvider? openIdConnect = null)
    {
        // An explicit list wins; otherwise "Mixed" becomes ["Password", "Negotiate"], and a null
        // or unknown legacy type makes deserialization fail with JsonException.
        Methods = methods ?? legacyType switch
        {
            "Jwt" => new[] { "Password" },
            "Negotiate" => new[] { "Negotiate" },
            "Mixed" => new[] { "Password", "Negotiate" },
            _ => throw new JsonException("Authentication methods and a supported legacy type are missing.")
        };
        LegacyType = legacyType;
        OpenIdConnect = openIdConnect;
    }

    public string[] Methods { get; }

    public string? LegacyType { get; }

    public OpenIdConnectProvider? OpenIdConnect { get; }
}
