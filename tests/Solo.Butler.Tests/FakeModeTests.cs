/*
 * Checks the service with Butler:UseFakes on. The first two tests configure no server at all.
 * Login answers Fakes.Token and sets the solo_authToken cookie, every request is signed in as one
 * fixed user, and the context's clients answer fixed values without a server. The hybrid test
 * keeps the Stub's settings and adds UseHybridFakes. Its validation parameters still accept the
 * stub's tokens and refuse Fakes.Token, while requests still sign in as the fixed user.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.IdentityModel.JsonWebTokens;
using Solo.Butler.Api;
using Solo.Butler.Authentication;
using Solo.Butler.Common;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Tests;

public sealed class FakeModeTests(Stub stub) : IClassFixture<Stub>
{
    /// <summary>
    /// The user id the fake scheme signs in, compared as text against /api/me and the identity
    /// provider.
    /// </summary>
    private const string FakeUserId = "25fa1bd3-8902-49e1-9f8d-74103030acd7";

    [Fact]
    public async Task Login_answers_the_fake_token_and_sets_the_current_cookie()
    {
        // Only UseFakes is set, with no ApiHost; SessionTests shows that the same gap makes
        // startup fail when fakes are off.
        await using var app = await Service.StartAsync(new() { ["Butler:UseFakes"] = "true" });

        using var response = await app.GetTestClient().PostAsJsonAsync("/api/butler/login", new { login = "any", password = "any" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(Fakes.Token, (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["jwt"]);
        Assert.Equal("solo_authToken", Service.CookieName(app));
        Assert.Equal(Fakes.Token, response.SetCookie(app));
    }

    [Fact]
    public async Task The_test_scheme_signs_every_request_in_as_the_fake_user_and_the_fake_clients_answer()
    {
        await using var app = await Service.StartAsync(new() { ["Butler:UseFakes"] = "true" });

        Assert.Equal(FakeUserId, await (await app.SendAsync(HttpMethod.Get, "/api/me")).Content.ReadAsStringAsync());
        var context = app.Get<IButlerContext>();
        Assert.Equal("test user", (await context.User.GetUserInfoAsync(Guid.NewGuid())).Value.Username);
        Assert.Equal(Fakes.PublicKey, (await context.Service.GetPublicKeyAsync()).Value.Key);
        // The fake identity provider returns the fixed user regardless of the token passed.
        Assert.Equal(FakeUserId, context.IdentityProvider.Get(string.Empty).Id.ToString());
#pragma warning disable CS0618
        Assert.Equal("Jwt", await app.Get<IAuthenticationTypeProvider>().GetAuthenticationTypeAsync());
#pragma warning restore CS0618
    }

    [Fact]
    public async Task Hybrid_fakes_keep_the_real_key_and_validation_parameters()
    {
        var settings = Service.Settings(stub, confidential: false);
        settings["Butler:UseFakes"] = "true";
        settings["Butler:UseHybridFakes"] = "true";
        await using var app = await Service.StartAsync(settings);

        var parameters = app.Get<ITokenValidationParametersFactory>().Create();

        // The real key is kept: a stub-signed token passes and Fakes.Token fails under the same
        // parameters.
        Assert.True((await new JsonWebTokenHandler().ValidateTokenAsync(stub.TokenFor(stub.Alice), parameters)).IsValid);
        Assert.False((await new JsonWebTokenHandler().ValidateTokenAsync(Fakes.Token, parameters)).IsValid);
        // Request sign-in still goes through the fake scheme, even with no token sent.
        Assert.Equal(FakeUserId, await (await app.SendAsync(HttpMethod.Get, "/api/me")).Content.ReadAsStringAsync());
    }
}
