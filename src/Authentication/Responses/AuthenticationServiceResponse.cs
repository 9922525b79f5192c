/*
 * JSON body naming the login address as authServiceUrl, built by resolving a relative path against
 * the host URI.
 */
using System.Text.Json.Serialization;

namespace Solo.Butler.Authentication.Responses;

internal sealed record AuthenticationServiceResponse
{
	[JsonPropertyName("authServiceUrl")]
	public required string AuthServiceUrl { get; init; }

	public static AuthenticationServiceResponse Create(Uri host, string relative) => new()
	{
		AuthServiceUrl = new Uri(host, relative).ToString(),
	};
}
