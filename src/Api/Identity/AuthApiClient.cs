/*
 * Sends the identity HTTP calls through one injected HttpClient and keeps no other state. Each
 * method builds a request, sends it and hands the response to ReadAsResultAsync, which turns it
 * into a ButlerResult or ButlerValueResult. Login, code exchange and refresh post a JSON body via
 * PostAsJsonAsync. User info and logout build the message by hand so that authorization cookies
 * can be attached. Each response is disposed once its result has been read.
 */
using System.Net.Http.Json;

using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.AuthorizationFlow;
using Solo.Butler.Api.Identity.Info;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.RefreshTokens;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;

namespace Solo.Butler.Api.Identity;

/// <inheritdoc />
internal sealed class AuthApiClient : IButlerAuthApiClient
{
	private readonly HttpClient _http;

	/// <inheritdoc cref="AuthApiClient" />
	public AuthApiClient(HttpClient httpClient)
	{
		_http = httpClient;
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<UserInfo>> GetUserInfoAsync(
		AuthorizationContext authorizationContext,
		CancellationToken ct = default)
	{
		// The cookies go onto this request alone, not onto the shared HttpClient's default headers.
		using var request = new HttpRequestMessage(HttpMethod.Get, Routes.Public.UserInfo);
		// The helper receives the client's BaseAddress together with the context, alongside the
		// cookies taken from that context.
		request.Headers.AddAuthorizationCookies(_http.BaseAddress, authorizationContext);

		// The `using` disposes the response only after the awaited ReadAsResultAsync has finished
		// reading it.
		using var response = await _http.SendAsync(request, ct);
		return await response.ReadAsResultAsync<UserInfo>(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
	{
		// The request object is serialized as the JSON body exactly as given; nothing in it is
		// checked here.
		using var response = await _http.PostAsJsonAsync(Routes.Public.Login, request, ct);
		return await response.ReadAsResultAsync<AuthenticationResponse>(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct = default)
	{
		// The bare code is wrapped in the request type, so the body is a JSON object with an
		// AuthorizationCode property rather than a lone GUID.
		var request = new ExchangeAuthorizationCodeRequest()
		{
			AuthorizationCode = authorizationCode,
		};

		using var response = await _http.PostAsJsonAsync(Routes.Public.ExchangeAuthorizationCode, request, ct);
		return await response.ReadAsResultAsync<ExchangeAuthorizationCodeResponse>(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default)
	{
		// This uses the same route and body shape as
		// IntegrationAccountApiClient.RefreshTokenAsync.
		using var response = await _http.PostAsJsonAsync(Routes.Public.RefreshToken, new RefreshTokenRequest()
		{
			Token = token,
		}, ct);

		return await response.ReadAsResultAsync<RefreshTokenResponse>(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerResult> LogoutAsync(AuthorizationContext authorizationContext, CancellationToken ct = default)
	{
		// The cookies go onto this request alone; the logout request is sent with no body.
		using var request = new HttpRequestMessage(HttpMethod.Post, Routes.Public.Logout);
		request.Headers.AddAuthorizationCookies(_http.BaseAddress, authorizationContext);

		using var response = await _http.SendAsync(request, ct);
		// The non-generic overload reads only success or error, with no value.
		return await response.ReadAsResultAsync(ct);
	}

	/// <inheritdoc />
	public async Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default)
	{
		// The result gives the type as a plain string.
		using var response = await _http.GetAsync(Routes.Public.AuthenticationType, ct);
		return await response.ReadAsResultAsync<string>(ct);
	}
}
