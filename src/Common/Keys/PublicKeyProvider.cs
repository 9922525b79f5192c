using System.Net.Http.Json;
using Solo.Butler.Api.Services.Responses;

namespace Solo.Butler.Common.Keys;

/// <summary>
/// Reads Butler's public key (PEM) from the services route.
/// </summary>
internal sealed class PublicKeyProvider : IButlerPublicKeyProvider
{
	private readonly HttpClient _httpClient;

	public PublicKeyProvider(HttpClient httpClient)
	{
		_httpClient = httpClient;
	}

	/// <inheritdoc />
	public async Task<string> GetAsync(CancellationToken ct = default)
	{
		var response = await _httpClient.GetFromJsonAsync<PublicKeyResponse>(WellKnown.Routes.Services.PublicKey, ct);
		return response!.Key;
	}
}
