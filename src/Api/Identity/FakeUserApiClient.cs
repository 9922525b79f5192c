/*
 * Stands in for the user API without any network calls, and every method returns a fixed success.
 * Login yields Fakes.Token, refresh hands the caller's token back, and user info is always the
 * same admin user. Login by credentials and the authorization-code exchange give out the same
 * token, while LoginAsync issues a fresh random code that the exchange ignores.
 */
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Api.Identity.Info;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Api.Identity.PasswordReset;
using Solo.Butler.Api.Services.AuthorizationFlow;
using Solo.Butler.Authorization.Models;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using System.Text.Json;

namespace Solo.Butler.Api.Identity;

/// <inheritdoc/>
internal sealed class FakeUserApiClient : IButlerUserApiClient
{
    /// <inheritdoc/>
    public Task<ButlerValueResult<TokenResponse>> LoginByCredentialsAsync(AuthenticationRequest request, CancellationToken ct = default)
    {
        return Task.FromResult((ButlerValueResult<TokenResponse>)new TokenResponse() { Jwt = Fakes.Token });
    }

    public Task<ButlerValueResult<AuthenticationResponse>> LoginAsync(AuthenticationRequest request, CancellationToken ct = default)
    {
        // A new Guid on each call; ExchangeAuthorizationCodeAsync accepts any code, so this value
        // never has to round-trip.
        return Task.FromResult((ButlerValueResult<AuthenticationResponse>)new AuthenticationResponse { AuthorizationCode = Guid.NewGuid() });
    }

    /// <inheritdoc/>
    public async Task<ButlerResult> InitiateLogoutAsync(AuthorizationContext userContext, CancellationToken ct = default)
    {
        return ButlerResult.Success(System.Net.HttpStatusCode.NoContent);
    }

    public Task<ButlerValueResult<ExchangeAuthorizationCodeResponse>> ExchangeAuthorizationCodeAsync(Guid authorizationCode, CancellationToken ct = default)
    {
        return Task.FromResult((ButlerValueResult<ExchangeAuthorizationCodeResponse>)new ExchangeAuthorizationCodeResponse() { Token = Fakes.Token });
    }

    /// <inheritdoc/>
    public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(AuthorizationContext userContext, CancellationToken ct = default)
    {
        // The incoming token is returned unchanged with lifetime TimeSpan.MaxValue; adding that
        // lifetime to a current DateTime throws ArgumentOutOfRangeException rather than giving a
        // far date.
        return (ButlerValueResult<RefreshTokenResponse>)new RefreshTokenResponse()
        {
            Token = userContext.Token,
            TokenLifetime = TimeSpan.MaxValue
        };
    }

    /// <inheritdoc/>
    public Task<ButlerValueResult<UserInfo>> GetUserInfoAsync(Guid userId, CancellationToken ct = default)
    {
        return Task.FromResult((ButlerValueResult<UserInfo>)new UserInfo()
        {
            // The same fixed user is returned for every userId, with role Admin and
            // AccountType.User, so the argument is ignored.
            Id = Guid.Parse("25FA1BD3-8902-49E1-9F8D-74103030ACD7"),
            Username = "test user",
            Email = "sample@mail.ru",
            Roles = ["Admin"],
            AccountType = AccountType.User
        });
    }

    /// <inheritdoc/>
    public Task<ButlerResult> RequestPasswordResetAsync(string email, CancellationToken ct = default)
    {
        // Accepted for any email, including null or empty, since nothing is checked.
        return Task.FromResult(ButlerResult.Success(System.Net.HttpStatusCode.Accepted));
    }

    [Obsolete("Используйте GetAuthenticationMethodsAsync для выбора способа входа.")]
    public Task<ButlerValueResult<string>> GetAuthenticationTypeAsync(CancellationToken ct = default)
        => Task.FromResult<ButlerValueResult<string>>("Jwt");

    /// <summary>
    /// Matches what the AuthenticationMethodsResponse constructor would derive from legacy type
    /// "Jwt", keeping this fake consistent with GetAuthenticationTypeAsync.
    /// </summary>
    public Task<ButlerValueResult<AuthenticationMethodsResponse>> GetAuthenticationMethodsAsync(
        CancellationToken ct = default)
        => Task.FromResult<ButlerValueResult<AuthenticationMethodsResponse>>(
            new AuthenticationMethodsResponse(methods: ["Password"], legacyType: "Jwt"));
}
