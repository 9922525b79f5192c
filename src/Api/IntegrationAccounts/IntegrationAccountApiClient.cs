/*
 * Posts integration-account login and refresh requests as JSON through the injected HttpClient and
 * converts each response with ReadAsResultAsync. Refresh wraps the current token in
 * RefreshTokenRequest and posts it to the same route AuthApiClient uses for users.
 */
using System.Net.Http.Json;

using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;

namespace Solo.Butler.Api.IntegrationAccounts;

/// <inheritdoc />
internal sealed class IntegrationAccountApiClient : IButlerIntegrationAccountApiClient
{
	private readonly HttpClient _client;

	/// <inheritdoc cref="IntegrationAccountApiClient" />
	public IntegrationAccountApiClient(HttpClient httpClient)
	{
		_client = httpClient;
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<string>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
	{
		using var response = await _client.PostAsJsonAsync(Routes.Public.IntegrationLogin, request, ct);
		// The login body is the token itself rather than an object, so it is read as a string;
		// IntegrationAuthorizationProvider caches that string.
		return await response.ReadAsResultAsync<string>(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default)
	{
		using var response = await _client.PostAsJsonAsync(Routes.Public.RefreshToken, new RefreshTokenRequest()
		{
			Token = token,
		}, ct);

		return await response.ReadAsResultAsync<RefreshTokenResponse>(ct);
	}
}
