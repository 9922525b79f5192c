/*
 * Implements the auth client contract without any HTTP. Every method returns an already-completed
 * task holding a fixed successful result, built through the implicit conversion from a value to
 * ButlerValueResult. Arguments and cancellation tokens are ignored, so these calls never fail and
 * never observe cancellation.
 */
using System.Net;

using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.AuthorizationFlow;
using Solo.Butler.Api.Identity.Info;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Identity;

/// <inheritdoc />
internal sealed class FakeAuthApiClient : IButlerAuthApiClient
{
	/// <inheritdoc />
	public Task<ButlerValueResult<UserInfo>> GetUserInfoAsync(AuthorizationContext authorizationContext, CancellationToken ct = default)
	{
		// The same user, with the Admin role and the User account type, is returned whatever
		// context is passed.
		return Task.FromResult<ButlerValueResult<UserInfo>>(new UserInfo()
		{
			Id = Guid.Parse("25FA1BD3-8902-49E1-9F8D-74103030ACD7"),
			Username = "test user",
			Email = "sample@mail.example",
			Roles = ["Admin"],
			AccountType = Authorization.Models.AccountType.User,
		});
	}

	/// <inheritdoc />
	public Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
	{
		// A new random code is returned each call. ExchangeAuthorizationCodeAsync here accepts any
		// code, so login followed by exchange always succeeds.
		return Task.FromResult<ButlerValueResult<AuthenticationResponse>>(new AuthenticationResponse()
		{
			AuthorizationCode = Guid.NewGuid(),
		});
	}

	/// <inheritdoc />
	public Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct = default)
	{
		return Task.FromResult<ButlerValueResult<ExchangeAuthorizationCodeResponse>>(new ExchangeAuthorizationCodeResponse()
		{
			Token = "faketoken",
		});
	}

	/// <inheritdoc />
	public Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default)
	{
		// The lifetime is TimeSpan.MaxValue, so by this value the token never runs out.
		return Task.FromResult<ButlerValueResult<RefreshTokenResponse>>(new RefreshTokenResponse()
		{
			Token = "fakeToken",
			TokenLifetime = TimeSpan.MaxValue,
		});
	}

	/// <inheritdoc />
	public Task<ButlerResult> LogoutAsync(AuthorizationContext authorizationContext, CancellationToken ct = default)
	{
		// Success carries 204 NoContent, since logout returns no body.
		return Task.FromResult(ButlerResult.Success(HttpStatusCode.NoContent));
	}

	/// <inheritdoc />
	public Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default)
	{
		// When this client is registered, "Jwt" is what AuthenticationProxyProvider caches as the
		// authentication type.
		return Task.FromResult<ButlerValueResult<string>>("Jwt");
	}
}
