/*
 * Drives the Butler API clients in a running service against the Stub fixture, which records the
 * paths it is called on and the cookies it receives. Each test starts a service with
 * Service.Settings(stub) and takes a client from its container with Get. It clears the stub's
 * records so only its own calls remain, then checks both the answers and what reached the stub.
 * The confidential setting chooses the route family. With it, calls go to the service routes after
 * fetching a client token from connect/token. Without it, calls go to the public routes with the
 * user's token alone. The last test checks OAuth bearer validation in the full service and in a
 * host registered with AddButlerOAuthValidation only.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using OpenIddict.Validation.AspNetCore;
using Solo.Butler.Api;
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity;
using Solo.Butler.Api.Notifications;
using Solo.Butler.Authorization.Models;
using Solo.Butler.Authorization.SystemAccounts;
using Solo.Butler.Common.Keys;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Extensions;

namespace Solo.Butler.Tests;

/// <summary>
/// The API clients, keys, identities and OAuth tokens, against the sign-in stand-in.
/// </summary>
public sealed class ClientTests(Stub stub) : IClassFixture<Stub>
{
    [Fact]
    public async Task User_calls_take_the_service_routes_with_the_client_token_and_the_public_routes_without()
    {
        await using var confidential = await Service.StartAsync(Service.Settings(stub));
        var user = confidential.Get<IButlerContext>().User;
        // Clearing after start drops calls made while the service was starting, so the path list
        // below holds only this test's calls.
        stub.Paths.Clear();

        Assert.Equal("alice", (await user.GetUserInfoAsync(stub.Alice.Id)).Value.Username);
        Assert.Equal(HttpStatusCode.Accepted, (await user.RequestPasswordResetAsync("alice@example.test")).StatusCode);
        var refreshed = await user.RefreshTokenAsync(AuthorizationContext.Create(stub.TokenFor(stub.Alice)));
        Assert.Equal(HttpStatusCode.NoContent, (await user.InitiateLogoutAsync(AuthorizationContext.Create(refreshed.Value.Token))).StatusCode);
        // With the confidential setting the first user call also fetches a client token from
        // connect/token, and every user call goes to a service route. The discovery document
        // request is filtered out so the check does not depend on it.
        Assert.Equal(
            ["connect/token", "service/api/v1/user/info", "service/api/v1/user/requestPasswordReset", "service/api/v1/user/refreshToken", "service/api/v1/user/initiateLogout"],
            stub.Paths.Where(x => x != ".well-known/openid-configuration"));

        // confidential: false makes the same user client use the public routes instead.
        await using var plain = await Service.StartAsync(Service.Settings(stub, confidential: false));
        user = plain.Get<IButlerContext>().User;
        var token = stub.TokenFor(stub.Bob);
        stub.Paths.Clear();

        Assert.True((await user.RefreshTokenAsync(AuthorizationContext.Create(token))).Succeeded);
        Assert.Equal(HttpStatusCode.NoContent, (await user.InitiateLogoutAsync(AuthorizationContext.Create(token))).StatusCode);
        // Without client credentials the service-only user info call comes back 401, and the path
        // list below shows it adds nothing to the stub's paths.
        Assert.Equal(HttpStatusCode.Unauthorized, (await user.GetUserInfoAsync(stub.Alice.Id)).StatusCode);
        // The public logout route is named logout, while the service route is initiateLogout.
        Assert.Equal(["public/api/v1/user/refreshToken", "public/api/v1/user/logout"], stub.Paths);
    }

    [Fact]
    public async Task User_cookies_go_only_with_the_call_made_for_that_user()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub, confidential: false));
        var auth = app.Get<IButlerAuthApiClient>();
        var user = app.Get<IButlerContext>().User;
        // The differing second arguments make the two tokens for stub.Alice different strings, so
        // the cookie list can tell which call carried which.
        string alice = stub.TokenFor(stub.Alice, 50), bob = stub.TokenFor(stub.Bob, 40), alice2 = stub.TokenFor(stub.Alice, 30);
        stub.Cookies.Clear();

        Assert.Equal("alice", (await auth.GetUserInfoAsync(AuthorizationContext.Create(alice))).Value.Username);
        Assert.Equal(HttpStatusCode.NoContent, (await auth.LogoutAsync(AuthorizationContext.Create(alice))).StatusCode);
        Assert.Equal("bob", (await auth.GetUserInfoAsync(AuthorizationContext.Create(bob))).Value.Username);
        Assert.Equal(HttpStatusCode.NoContent, (await user.InitiateLogoutAsync(AuthorizationContext.Create(bob))).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await user.InitiateLogoutAsync(AuthorizationContext.Create(alice2))).StatusCode);
        // Five calls give five cookies in call order, each carrying exactly its own context's
        // token. A cookie from an earlier call for another user never rides along on a later one.
        Assert.Equal(new[] { alice, alice, bob, bob, alice2 }.Select(x => $"solo_authToken={x}"), stub.Cookies);
    }

    [Fact]
    public async Task System_account_token_is_logged_in_once_reused_refreshed_and_added_by_the_handler()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        var provider = app.Get<ISystemTokenProvider>();
        stub.Paths.Clear();

        var token = await provider.GetAsync();
        // The second GetAsync returns the same token, and the single login path below shows no new
        // login was made.
        Assert.Equal(token, await provider.GetAsync());
        Assert.Equal(["service/api/v1/account/login"], stub.Paths);
        Assert.Equal("Service", new JsonWebToken(token).GetClaim("account_type").Value);
        Assert.True((await app.Get<IButlerContext>().Account.RefreshTokenAsync(token)).Succeeded);

        var capture = new CaptureHandler();
        var handler = app.Get<ButlerServiceAuthHandler>();
        // The handler from the container gets a capturing inner handler instead of a network, so
        // the request it would send can be inspected.
        handler.InnerHandler = capture;
        await new HttpClient(handler).GetAsync("http://127.0.0.1/");
        // The handler adds the provider's cached token as a Bearer authorization header.
        Assert.Equal($"Bearer {token}", capture.Request!.Headers.Authorization!.ToString());
    }

    [Fact]
    public async Task Subscribing_to_notifications_succeeds_for_the_contexts_user_and_an_empty_instance_id_or_a_foreign_token_comes_back_failed()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        var client = app.Get<IButlerNotificationsApiClient>();
        var context = AuthorizationContext.Create(stub.TokenFor(stub.Alice));

        Assert.Equal(HttpStatusCode.NoContent, (await client.SubscribeAsync(context, new() { InstanceId = "instance-1" })).StatusCode);
        // Fakes.Token was not issued by the stub, so the stub refuses it and the client passes on
        // 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.SubscribeAsync(AuthorizationContext.Create(Fakes.Token), new() { InstanceId = "instance-1" })).StatusCode);

        // An empty InstanceId comes back as a failed result carrying 400 and the server's message,
        // not as an exception.
        var failed = await client.SubscribeAsync(context, new() { InstanceId = "" });
        Assert.True(failed.Failed);
        Assert.Equal(new Exceptions.Error(HttpStatusCode.BadRequest, "instanceId is required."), failed.Error);
    }

    [Fact]
    public async Task Public_key_comes_from_the_server_or_from_the_configured_file_and_an_empty_file_is_refused()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        // With no PublicKeyPath configured, both the service API and key storage yield the stub's
        // PEM key.
        Assert.Equal(stub.Tokens.PublicKeyPem, (await app.Get<IButlerContext>().Service.GetPublicKeyAsync()).Value.Key);
        Assert.Equal(stub.Tokens.PublicKeyPem, await app.Get<IButlerKeyStorageService>().GetPublicKeyAsync());

        var file = Path.GetTempFileName();
        var settings = Service.Settings(stub);
        // Setting PublicKeyPath makes key storage read the file instead of asking the server.
        settings["Butler:PublicKeyPath"] = file;
        await File.WriteAllTextAsync(file, "key from file");
        await using var fromFile = await Service.StartAsync(settings);
        Assert.Equal("key from file", await fromFile.Get<IButlerKeyStorageService>().GetPublicKeyAsync());

        // Content of only whitespace counts as empty: storage throws FileNotFoundException even
        // though the file exists.
        await File.WriteAllTextAsync(file, " \n");
        await using var empty = await Service.StartAsync(settings);
        var error = await Assert.ThrowsAsync<FileNotFoundException>(() => empty.Get<IButlerKeyStorageService>().GetPublicKeyAsync());
        Assert.Equal("Файл публичного ключа Butler пуст", error.Message);
        File.Delete(file);
    }

    [Fact]
    public async Task Identity_provider_reads_a_server_token_expired_or_not_and_refuses_a_foreign_one()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        var identities = app.Get<IButlerContext>().IdentityProvider;

        // The token's negative second argument gives an already expired token, yet Get still
        // returns an identity with its claims read.
        var identity = identities.Get(stub.TokenFor(stub.Alice, -10));

        Assert.Equal(
            (stub.Alice.Id, "alice", "alice@example.test", "Basic", AccountType.User),
            (identity.Id, identity.Username, identity.Email, identity.LoginProvider, identity.AccountType));
        Assert.Equal(["Admin"], identity.Roles);
        // A token not signed by the stub gives null rather than an exception.
        Assert.Null(identities.Get(Fakes.Token));
    }

    [Fact]
    public async Task OAuth_bearer_tokens_are_accepted_for_the_services_resource_and_refused_for_another()
    {
        // Tokens come straight from the stub by the client_credentials grant for another client.
        // The first names example.api as its scope; the second names a different resource.
        var accepted = await ClientTokenAsync("example.api");
        var refused = await ClientTokenAsync("another.api");

        await using var app = await Service.StartAsync(Service.Settings(stub));
        // The service accepts the example.api token on /api/me and answers 401 for the other.
        Assert.Equal(HttpStatusCode.OK, (await app.SendAsync(HttpMethod.Get, "/api/me", bearer: accepted)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.SendAsync(HttpMethod.Get, "/api/me", bearer: refused)).StatusCode);

        // A second host is built by hand with only OAuth validation and authorization registered,
        // so the same outcome here rests on AddButlerOAuthValidation alone.
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // Clearing the default sources keeps environment variables and appsettings files from
        // changing the outcome.
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddInMemoryCollection(Service.Settings(stub));
        builder.Services.AddButlerOAuthValidation(builder.Configuration);
        builder.Services.AddAuthentication(OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme);
        builder.Services.AddAuthorization();
        await using var validationOnly = builder.Build();
        validationOnly.MapGet("/", () => "ok").RequireAuthorization();
        await validationOnly.StartAsync();
        Assert.Equal(HttpStatusCode.OK, (await validationOnly.SendAsync(HttpMethod.Get, "/", bearer: accepted)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await validationOnly.SendAsync(HttpMethod.Get, "/", bearer: refused)).StatusCode);
    }

    /// <summary>
    /// Posts a client_credentials form to the stub's connect/token and returns access_token.
    /// GetProperty throws KeyNotFoundException if the answer carries no such property.
    /// </summary>
    private async Task<string> ClientTokenAsync(string scope)
    {
        using var response = await stub.Http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = "other-service",
            ["client_secret"] = "other-secret",
            ["scope"] = scope,
        }));
        return (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("access_token").GetString()!;
    }
}
