using System.Text.Json.Serialization;

namespace Solo.Butler.Authorization.Responses;

/// <summary>
/// Тело ответа с адресом страницы входа.
/// </summary>
internal sealed record RedirectResponse
{
	[JsonPropertyName("authServiceUrl")]
	public required string AuthServiceUrl { get; init; }

	/// <summary>
	/// The login page address under the API host; the service id, when set, goes into its query.
	/// </summary>
	public static RedirectResponse Create(Uri apiHost, Uri relative, Guid? serviceId) => new()
	{
		AuthServiceUrl = new Uri(apiHost, relative) + (serviceId is null ? string.Empty : $"?serviceId={serviceId}"),
	};
}
