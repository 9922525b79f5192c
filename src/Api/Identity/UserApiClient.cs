/*
 * Calls the identity server over the injected HttpClient and turns each response into a
 * ButlerValueResult or ButlerResult via ReadAsResultAsync. Refresh, code exchange and logout first
 * ask ITransportDetailsProvider.UseObsolete(). When it returns true, they go to the public routes
 * in the obsolete region instead of the services routes, and logout there sends the user's cookies
 * rather than a JSON body. Credential login is two calls in order: post the credentials for an
 * authorization code, then exchange that code for a token. Method discovery falls back to the
 * legacy authentication-type endpoint when the newer one is not served.
 */
using Microsoft.AspNetCore.WebUtilities;
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Api.Identity.Info;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.PasswordReset;
using Solo.Butler.Api.Services.AuthorizationFlow;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using System.Net.Http.Json;

namespace Solo.Butler.Api.Identity;

/// <inheritdoc />
internal sealed class UserApiClient : IButlerUserApiClient
{
    /// <summary>
    /// Asked on every call, not once at construction, to choose between obsolete and services
    /// routes.
    /// </summary>
    private readonly ITransportDetailsProvider _transportDetails;
    /// <summary>
    /// Shared by all methods; its BaseAddress is also used when cookies are attached for obsolete
    /// logout.
    /// </summary>
    private readonly HttpClient _httpClient;


    public UserApiClient(ITransportDetailsProvider provider, HttpClient httpClient)
    {
        this._transportDetails = provider;
        this._httpClient = httpClient;
    }

    /// <inheritdoc />
    public async Task<ButlerValueResult<TokenResponse>> LoginByCredentialsAsync(AuthenticationRequest request, CancellationToken ct = default)
    {
        // Failure at this step returns early with the server's error, so no exchange is attempted.
        var authorizationCodeResult = await this.RequestAuthorizationCodeAsync(request, ct);
        if (authorizationCodeResult.Failed)
            return ButlerValueResult<TokenResponse>.Failure(authorizationCodeResult.Error.Value);

        // The code from the first step is spent here; only the token string is copied into the
        // TokenResponse.
        var tokenResult = await this.ExchangeAuthorizationCodeAsync(authorizationCodeResult.Value.AuthorizationCode, ct);
        if (tokenResult.Failed)
            return ButlerValueResult<TokenResponse>.Failure(tokenResult.Error.Value);

        return new TokenResponse() { Jwt = tokenResult.Value.Token };
    }

    /// <inheritdoc />
    public async Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
    {
        // Returns just the authorization code; the caller must exchange it itself with
        // ExchangeAuthorizationCodeAsync.
        return await this.RequestAuthorizationCodeAsync(request, ct);
    }

    /// <inheritdoc/>
    public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(AuthorizationContext userContext, CancellationToken ct = default)
    {
        if (this._transportDetails.UseObsolete())
            return await ObsoleteRefreshTokenAsync(userContext, ct);

        // Services route for user-token refresh; the body is the same RefreshTokenRequest as in
        // the obsolete path, and only the route differs.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Services.RefreshUserToken, new RefreshTokenRequest()
        {
            Token = userContext.Token
        }, ct);

        return await response.ReadAsResultAsync<RefreshTokenResponse>(ct);
    }


    /// <inheritdoc />
    public async Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct = default)
    {
        if (this._transportDetails.UseObsolete())
            return await ObsoleteExchangeAuthorizationCodeAsync(authorizationCode, ct);

        var request = new ExchangeAuthorizationCodeRequest
        {
            AuthorizationCode = authorizationCode
        };

        using var response = await this._httpClient.PostAsJsonAsync( Routes.Services.ExchangeAuthorizationCode, request, ct);

        return await response.ReadAsResultAsync<ExchangeAuthorizationCodeResponse>(ct);
    }

    /// <inheritdoc />
    public async Task<ButlerResult> InitiateLogoutAsync(AuthorizationContext userContext, CancellationToken ct = default)
    {
        // The obsolete path sends cookies built from userContext; the services path below sends
        // the token as Jwt in a JSON body.
        if (this._transportDetails.UseObsolete())
            return await this.InitiateObsoleteLogoutAsync(userContext, ct);

        var request = new InitiateLogoutRequest
        {
            Jwt = userContext.Token
        };

        using var response = await this._httpClient.PostAsJsonAsync(Routes.Services.InitiateLogout, request, ct);

        return await response.ReadAsResultAsync(ct);
    }

    /// <inheritdoc/>
    public async Task<ButlerValueResult<UserInfo>> GetUserInfoAsync(Guid userId, CancellationToken ct = default)
    {
        // Appends userId as a query parameter; Guid.ToString() gives the lowercase hyphenated
        // form, which needs no escaping.
        var uri = QueryHelpers.AddQueryString(Routes.Services.UserInfo.ToString(), new Dictionary<string, string>
        {
            ["userId"] = userId.ToString()
        });
        using var response = await this._httpClient.GetAsync(uri, ct);

        return await response.ReadAsResultAsync<UserInfo>(ct);
    }

    /// <inheritdoc/>
    public async Task<ButlerResult> RequestPasswordResetAsync(string email, CancellationToken ct = default)
    {
        // There is no UseObsolete branch here, so this request always goes to the services route.
        using var response = await this._httpClient.PostAsJsonAsync(
            Routes.Services.RequestPasswordReset,
            new RequestPasswordResetRequest(email),
            ct);

        return await response.ReadAsResultAsync(ct);
    }

    /// <summary>
    /// Returns the raw legacy type string; GetAuthenticationMethodsAsync uses the same route as its
    /// fallback.
    /// </summary>
    [Obsolete("Используйте GetAuthenticationMethodsAsync для выбора способа входа.")]
    /// <inheritdoc />
    public async Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default)
    {
        using var response = await this._httpClient.GetAsync(Routes.Public.AuthenticationType, ct);

        return await response.ReadAsResultAsync<string>(ct);
    }

    /// <inheritdoc />
    public async Task<ButlerValueResult<AuthenticationMethodsResponse>> GetAuthenticationMethodsAsync(
        CancellationToken ct = default)
    {
        using var response = await this._httpClient.GetAsync(Routes.Public.AuthenticationMethods, ct);

        // A 404 or 405 is taken to mean the server lacks the methods endpoint; any other status,
        // errors included, is read as a normal methods response.
        if (response.StatusCode is System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.MethodNotAllowed)
        {
            using var legacyResponse = await this._httpClient.GetAsync(Routes.Public.AuthenticationType, ct);
            var legacyResult = await legacyResponse.ReadAsResultAsync<string>(ct);
            // A legacy value such as "Mixed" becomes methods Password and Negotiate through the
            // response constructor. An unknown value makes that constructor throw JsonException,
            // which leaves this method as an exception rather than as a failure result.
            return legacyResult.Failed
                ? ButlerValueResult<AuthenticationMethodsResponse>.Failure(legacyResult.Error.Value)
                : ButlerValueResult<AuthenticationMethodsResponse>.Success(
                    new AuthenticationMethodsResponse(legacyType: legacyResult.Value),
                    legacyResult.StatusCode);
        }

        return await response.ReadAsResultAsync<AuthenticationMethodsResponse>(ct);
    }

    #region HTTP request methods

    /// <inheritdoc />
    private async Task<ButlerValueResult<AuthenticationResponse>> RequestAuthorizationCodeAsync(AuthenticationRequest request, CancellationToken ct)
    {
        // Posts the request to the public login route; both login methods use this as their first
        // step.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Public.Login, request, ct);

        return await response.ReadAsResultAsync<AuthenticationResponse>(ct);
    }

    #endregion

    #region HTTP request methods Obsolete

    /// <inheritdoc/>
    private async Task<ButlerValueResult<RefreshTokenResponse>> ObsoleteRefreshTokenAsync(AuthorizationContext userContext, CancellationToken ct)
    {
        // Public refresh route with the same RefreshTokenRequest body as the services path.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Public.RefreshToken, new RefreshTokenRequest()
        {
            Token = userContext.Token
        }, ct);

        return await response.ReadAsResultAsync<RefreshTokenResponse>(ct);
    }


    /// <inheritdoc />
    private async Task<ButlerResult> InitiateObsoleteLogoutAsync(AuthorizationContext userContext, CancellationToken ct)
    {
        // Кладет все необходимые куки в заголовоки запроса
        using var request = new HttpRequestMessage(HttpMethod.Post, Routes.Public.InitiateLogout);
        // Cookies built from the base address and userContext go on this one message's headers,
        // not on the shared client's default headers.
        request.Headers.AddAuthorizationCookies(this._httpClient.BaseAddress, userContext);

        using var response = await this._httpClient.SendAsync(request, ct);

        return await response.ReadAsResultAsync(ct);
    }


    /// <inheritdoc />
    private async Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ObsoleteExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct)
    {
        var request = new ExchangeAuthorizationCodeRequest
        {
            AuthorizationCode = authorizationCode
        };

        // Same request body as the services exchange, sent to the public route.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Public.ExchangeAuthorizationCode, request, ct);

        return await response.ReadAsResultAsync<ExchangeAuthorizationCodeResponse>(ct);
    }

    #endregion
}
