/*
 * Implements the integration-account client with no network call. Login always succeeds with a
 * fixed token, and refresh hands back the given token with a lifetime of TimeSpan.MaxValue.
 */
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.IntegrationAccounts;

/// <inheritdoc />
internal sealed class FakeIntegrationAccountApiClient : IButlerIntegrationAccountApiClient
{
	/// <inheritdoc />
	public async Task<ButlerValueResult<string>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
	{
		return "fake token";
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default)
	{
		return new RefreshTokenResponse()
		{
			Token = token,
			TokenLifetime = TimeSpan.MaxValue,
		};
	}
}
