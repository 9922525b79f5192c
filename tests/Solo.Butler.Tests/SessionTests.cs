/*
 * Tests the session flow end to end against the Stub fixture. It covers startup validation, login
 * and code exchange setting the cookie, and sign-in by that cookie. It also covers one shared
 * refresh of an expired cookie under concurrent requests, logout, an authToken in the query, route
 * and public host answers, and falling back to the legacy authentication type. SetCookie(app)
 * reads the service's cookie from a response. The asserts treat null as no cookie set and an empty
 * string as the cookie being deleted.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Options;
using Solo.Butler.Authentication;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Tests;

/// <summary>
/// Start, sign-in, the session cookie and logout, against the sign-in stand-in.
/// </summary>
public sealed class SessionTests(Stub stub) : IClassFixture<Stub>
{
    /// <summary>
    /// Reads one string property from a JSON body; GetProperty throws KeyNotFoundException if it is
    /// missing.
    /// </summary>
    private static async Task<string?> ReadAsync(HttpResponseMessage response, string property)
        => (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty(property).GetString();

    [Fact]
    public async Task AddButler_starts_from_configuration_and_refuses_to_start_without_ApiHost()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        Assert.Equal(HttpStatusCode.OK, (await app.SendAsync(HttpMethod.Get, "/api/butler/publicHost")).StatusCode);

        // Options validation runs at start, so a missing ApiHost with fakes off fails StartAsync
        // rather than the first request.
        var error = await Assert.ThrowsAsync<OptionsValidationException>(
            () => Service.StartAsync(new() { ["Butler:UseFakes"] = "false" }));
        Assert.Contains("ApiHost должен быть указан при UseFakes false", error.Message);
    }

    [Fact]
    public async Task Login_sets_the_cookie_and_a_wrong_password_answers_the_servers_status_and_message()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));

        using var ok = await app.GetTestClient().PostAsJsonAsync("/api/butler/login", new { login = "alice", password = "alice-password" });
        var jwt = await ReadAsync(ok, "jwt");
        // The jwt in the body and the cookie value are the same token.
        Assert.Equal(jwt, ok.SetCookie(app));
        Assert.Equal(stub.Alice.Id.ToString(), await (await app.SendAsync(HttpMethod.Get, "/api/me", jwt)).Content.ReadAsStringAsync());

        using var wrong = await app.GetTestClient().PostAsJsonAsync("/api/butler/login", new { login = "alice", password = "wrong" });
        Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
        // The stub's 401 and message are passed through unchanged, and no cookie is set.
        Assert.Equal("Wrong login or password.", await ReadAsync(wrong, "message"));
        Assert.Null(wrong.SetCookie(app));
    }

    [Fact]
    public async Task Code_exchange_turns_a_login_code_into_the_cookie_and_an_unknown_code_answers_the_servers_failure()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        // The authorization code comes from the stub's own public login with this service as
        // target, so the service only has to exchange it.
        using var login = await stub.Http.PostAsJsonAsync("public/api/v1/user/login",
            new { login = "alice", password = "alice-password", targetServiceId = Service.Id });

        using var response = await app.SendAsync(HttpMethod.Post, $"/api/butler/exchangeCode?code={await ReadAsync(login, "authorizationCode")}");

        var cookie = response.SetCookie(app);
        Assert.NotNull(cookie);
        Assert.Equal(stub.Alice.Id.ToString(), await (await app.SendAsync(HttpMethod.Get, "/api/me", cookie)).Content.ReadAsStringAsync());

        using var unknown = await app.SendAsync(HttpMethod.Post, $"/api/butler/exchangeCode?code={Guid.NewGuid()}");
        // An unknown code gets the stub's 400 and message passed on, again with no cookie.
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Equal("Unknown or used authorization code.", await ReadAsync(unknown, "message"));
        Assert.Null(unknown.SetCookie(app));
    }

    [Fact]
    public async Task The_cookie_signs_in_its_absence_answers_401_and_an_expired_one_is_refreshed_once()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));

        using var signedIn = await app.SendAsync(HttpMethod.Get, "/api/me", stub.TokenFor(stub.Bob));
        Assert.Equal(stub.Bob.Id.ToString(), await signedIn.Content.ReadAsStringAsync());

        using var anonymous = await app.SendAsync(HttpMethod.Get, "/api/me");
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);
        // The 401 body points to the login page built from ApiHost.
        Assert.Equal($"{stub.ApiHost}#/login", await ReadAsync(anonymous, "authServiceUrl"));

        var expired = stub.TokenFor(stub.Alice, -10);
        stub.Paths.Clear();
        // Four concurrent requests carry the same expired token.
        var responses = await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => app.SendAsync(HttpMethod.Get, "/api/me", expired)));

        Assert.All(responses, x => Assert.Equal(HttpStatusCode.OK, x.StatusCode));
        // All four get one and the same renewed cookie, and the stub sees a single refresh call,
        // so concurrent refreshes of one token are joined.
        var renewed = Assert.Single(responses.Select(x => x.SetCookie(app)).Distinct());
        Assert.NotNull(renewed);
        Assert.NotEqual(expired, renewed);
        Assert.Equal(1, stub.Count("public/api/v1/user/refreshToken"));
    }

    [Fact]
    public async Task Logout_deletes_the_cookie_logs_out_at_the_server_and_answers_the_login_page()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        var token = stub.TokenFor(stub.Alice);

        using var response = await app.SendAsync(HttpMethod.Post, "/api/user/logout", token);

        // An empty cookie value is how the deletion shows up.
        Assert.Equal(string.Empty, response.SetCookie(app));
        Assert.Equal($"{stub.ApiHost}#/login?serviceId={Service.Id}", await ReadAsync(response, "authServiceUrl"));
        // The stub now refuses to refresh the same token, showing the logout reached the server
        // too.
        using var refresh = await stub.Http.PostAsJsonAsync("public/api/v1/user/refreshToken", new { token });
        Assert.Equal(HttpStatusCode.Unauthorized, refresh.StatusCode);
    }

    [Fact]
    public async Task An_authToken_in_the_query_sets_the_cookie_only_when_valid()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        var token = stub.TokenFor(stub.Alice);

        using var valid = await app.SendAsync(HttpMethod.Get, $"/api/butler/publicHost?authToken={token}");
        using var invalid = await app.SendAsync(HttpMethod.Get, $"/api/butler/publicHost?authToken={Fakes.Token}");

        // A valid query token becomes the cookie; a token the stub did not sign sets none.
        Assert.Equal(token, valid.SetCookie(app));
        Assert.Null(invalid.SetCookie(app));
    }

    [Fact]
    public async Task Routes_and_public_host_come_from_the_options_else_from_the_request()
    {
        await using var fromRequest = await Service.StartAsync(Service.Settings(stub));
        using var response = await fromRequest.SendAsync(HttpMethod.Get, "/api/butler/routes");
        var routes = await response.Content.ReadFromJsonAsync<Dictionary<string, string>>();
        // With no PublicHost configured, the value is built from the request's host plus the
        // butler/ path.
        Assert.Equal("http://localhost/butler/", routes!["publicHost"]);
        Assert.Equal(stub.ApiHost.ToString(), routes["apiHost"]);
        Assert.Equal("public/api/v1/user", routes["public"]);

        var settings = Service.Settings(stub);
        // A configured PublicHost is answered verbatim instead.
        settings["Butler:PublicHost"] = "https://service.example/butler/";
        await using var fromOptions = await Service.StartAsync(settings);
        using var publicHost = await fromOptions.SendAsync(HttpMethod.Get, "/api/butler/publicHost");
        Assert.Equal("https://service.example/butler/", await ReadAsync(publicHost, "publicHost"));
    }

    [Fact]
    public async Task Authentication_type_and_methods_fall_back_to_the_legacy_type_on_an_old_server()
    {
        await using var app = await Service.StartAsync(Service.Settings(stub));
        // A current stub reports the Jwt type, which maps to Password.
        Assert.Equal("Jwt", await (await app.SendAsync(HttpMethod.Get, "/api/user/authenticationType")).Content.ReadAsStringAsync());
        Assert.Equal(["Password"], (await app.Get<IAuthenticationMethodsProvider>().GetAuthenticationMethodsAsync()).Methods);

        // A second Stub is started with legacy arguments so the service sees only the legacy Mixed
        // type, which it maps to Password and Negotiate.
        var legacy = new Stub { Args = ["--Butler:LegacyServer=true", "--Butler:AuthenticationType=Mixed"] };
        await legacy.InitializeAsync();
        await using var old = await Service.StartAsync(Service.Settings(legacy));
        Assert.Equal(["Password", "Negotiate"], (await old.Get<IAuthenticationMethodsProvider>().GetAuthenticationMethodsAsync()).Methods);
        await legacy.DisposeAsync();
    }
}
