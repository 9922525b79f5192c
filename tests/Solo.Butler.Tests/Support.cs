/*
 * Test fixtures for two servers and a recording HTTP handler. Stub starts the sign-in server on a
 * loopback port and inserts a middleware that logs every request path and Cookie header, and
 * delays refresh calls. Service builds an in-memory test server configured only from a dictionary
 * and wired with the library's cookie middleware, authentication and endpoints. Its extensions
 * send requests with a cookie or bearer token and read the service cookie back from responses.
 * Stub.InitializeAsync must finish before ApiHost, Settings or Service.Settings are used, because
 * they all read the started app.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Security.Claims;
using ButlerServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Solo.Butler.Endpoints;
using Solo.Butler.Extensions;
using Solo.Butler.Middlewares;

namespace Solo.Butler.Tests;

/// <summary>
/// The sign-in stand-in (stubs/ButlerServer) on 127.0.0.1 with a free port; it records the
/// paths it is asked for and answers refreshes after a short delay, so concurrent ones overlap.
/// </summary>
public sealed class Stub : IAsyncLifetime
{
    /// <summary>
    /// Assigned only in InitializeAsync; every member that reads it fails before then.
    /// </summary>
    private WebApplication _app = null!;

    /// <summary>
    /// Command-line settings of the stand-in, such as "--Butler:LegacyServer=true".
    /// </summary>
    public string[] Args { get; init; } = [];

    /// <summary>
    /// Each request path without its leading slash, in arrival order; "/refreshToken" is stored as
    /// "refreshToken". A concurrent queue because requests are handled in parallel.
    /// </summary>
    public ConcurrentQueue<string> Paths { get; } = new();

    /// <summary>
    /// The Cookie headers of the requests that carry one.
    /// </summary>
    public ConcurrentQueue<string> Cookies { get; } = new();
    /// <summary>
    /// Read after start so the port is the one actually bound; the trailing slash lets relative
    /// paths resolve beneath the host.
    /// </summary>
    public Uri ApiHost => new(_app.Urls.First() + "/");
    public ButlerTokens Tokens => _app.Services.GetRequiredService<ButlerTokens>();
    public ButlerServerSettings Settings => _app.Services.GetRequiredService<IOptions<ButlerServerSettings>>().Value;
    /// <summary>
    /// Alice and Bob throw when fewer than two users are configured.
    /// </summary>
    public Account Alice => Settings.Users[0];
    public Account Bob => Settings.Users[1];
    /// <summary>
    /// A new client on each access; callers own its disposal.
    /// </summary>
    public HttpClient Http => new() { BaseAddress = ApiHost };

    /// <summary>
    /// Exact match against the trimmed paths, so Count("refreshToken") ignores "/refreshToken" and
    /// any query string.
    /// </summary>
    public int Count(string path) => Paths.Count(x => x == path);

    /// <summary>
    /// A token of the stand-in for the account, meant for the test service.
    /// </summary>
    public string TokenFor(Account account, double minutes = 60)
        => Tokens.IssueFor(account, Service.Id.ToString(), TimeSpan.FromMinutes(minutes));

    public async Task InitializeAsync()
    {
        // Port 0 lets the system pick a free port; Args come last so they can add to or override
        // the defaults.
        _app = ButlerServerApp.Build(["--urls", "http://127.0.0.1:0", .. Args]);
        _app.Use(async (context, next) =>
        {
            Paths.Enqueue(context.Request.Path.Value!.TrimStart('/'));
            if (context.Request.Headers.Cookie.ToString() is { Length: > 0 } cookie)
            {
                Cookies.Enqueue(cookie);
            }

            // Only paths ending in "refreshToken" wait 300 ms, so two refreshes sent together are
            // both in flight at once.
            if (context.Request.Path.Value.EndsWith("refreshToken"))
            {
                await Task.Delay(300);
            }

            await next(context);
        });
        await _app.StartAsync();
    }

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

/// <summary>
/// A consuming service on a test server, joined as a service joins the library.
/// </summary>
public static class Service
{
    public static readonly Guid Id = Guid.Parse("5b1d0c2e-7a3f-4e8b-9c6d-2f1a0b9e8d7c");

    /// <summary>
    /// With confidential false the service account login and password are left out, giving a
    /// service without credentials.
    /// </summary>
    public static Dictionary<string, string?> Settings(Stub stub, bool confidential = true)
    {
        var settings = new Dictionary<string, string?>
        {
            ["Butler:ApiHost"] = stub.ApiHost.ToString(),
            ["Butler:ServiceId"] = Id.ToString(),
            ["Butler:OAuthResource"] = "example.api",
        };
        if (confidential)
        {
            settings["Butler:ServiceAccountCredentials:Login"] = "example-service";
            settings["Butler:ServiceAccountCredentials:Password"] = "example-secret";
        }

        return settings;
    }

    /// <summary>
    /// A non-null configure replaces AddButler entirely, so the caller must register the library's
    /// services itself.
    /// </summary>
    public static async Task<WebApplication> StartAsync(Dictionary<string, string?> settings, Action<IServiceCollection>? configure = null)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // Building fails on unresolvable registrations, and scoped services cannot be resolved
        // from the root provider.
        builder.Host.UseDefaultServiceProvider(o => o.ValidateOnBuild = o.ValidateScopes = true);
        // Removing the default sources means only the given dictionary applies, with no
        // appsettings or environment variables.
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddInMemoryCollection(settings);
        builder.Services.AddControllers().AddApplicationPart(typeof(Service).Assembly);
        if (configure is null)
        {
            builder.Services.AddButler(builder.Configuration);
        }
        else
        {
            configure(builder.Services);
        }

        var app = builder.Build();
        // The cookie middleware runs before authentication so its work is visible when the user is
        // authenticated.
        app.UseMiddleware<AuthenticationCookieMiddleware>();
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapButlerLogin();
        app.MapButlerCodeExchange();
        app.MapButlerRoutes();
        app.MapButlerPublicHost();
        app.MapLogout();
#pragma warning disable CS0618
        app.MapAuthenticationType();
#pragma warning restore CS0618
        app.MapControllers();
        // Returns the user_id claim, or an empty string when the claim is absent; unauthenticated
        // callers are challenged instead.
        app.MapGet("/api/me", (ClaimsPrincipal user) => user.FindFirst("user_id")?.Value ?? string.Empty).RequireAuthorization();
        await app.StartAsync();
        return app;
    }

    public static async Task<HttpResponseMessage> SendAsync(this WebApplication app, HttpMethod method, string url, string? cookie = null, string? bearer = null)
    {
        var request = new HttpRequestMessage(method, url);
        if (cookie is not null)
        {
            // The caller passes only the value; the name comes from the app's current cookie name.
            request.Headers.Add("Cookie", $"{CookieName(app)}={cookie}");
        }

        if (bearer is not null)
        {
            request.Headers.Add("Authorization", $"Bearer {bearer}");
        }

        return await app.GetTestClient().SendAsync(request);
    }

    public static string CookieName(WebApplication app)
        => app.Services.GetRequiredService<Common.ICookieNameProvider>().GetCurrent();

    /// <summary>
    /// The value the response sets for the service's cookie; null when it sets none.
    /// </summary>
    public static string? SetCookie(this HttpResponseMessage response, WebApplication app)
        => response.Headers.TryGetValues("Set-Cookie", out var values)
            ? values.Select(x => x.Split(';')[0]).Where(x => x.StartsWith(CookieName(app) + "=")).Select(x => x[(CookieName(app).Length + 1)..]).LastOrDefault()
            : null;

    /// <summary>
    /// The scope is never disposed; it exists so scoped services resolve under ValidateScopes.
    /// </summary>
    public static T Get<T>(this WebApplication app) where T : notnull
        => app.Services.CreateScope().ServiceProvider.GetRequiredService<T>();
}

/// <summary>
/// Records the request it is given and answers 200.
/// </summary>
public sealed class CaptureHandler : HttpMessageHandler
{
    public HttpRequestMessage? Request { get; private set; }

    /// <summary>
    /// Only the latest request is kept, and nothing is sent over the network.
    /// </summary>
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Request = request;
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK));
    }
}
