using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Solo.Butler.Common;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Endpoints;
using Solo.Butler.Extensions;

namespace Solo.Butler.Tests;

public sealed class FakeModeTests
{
    [Fact]
    public async Task Login_answers_the_fake_token_and_sets_the_current_cookie()
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Host.UseDefaultServiceProvider(o => { o.ValidateOnBuild = true; o.ValidateScopes = true; });
        builder.Services.AddButler(o => o.UseFakes = true);
        await using var app = builder.Build();
        app.MapButlerLogin();
        await app.StartAsync();

        using var response = await app.GetTestClient().PostAsJsonAsync("/api/butler/login", new { login = "any", password = "any" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(Fakes.Token, (await response.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["jwt"]);
        var cookieName = app.Services.GetRequiredService<ICookieNameProvider>().GetCurrent();
        Assert.StartsWith($"{cookieName}={Fakes.Token};", response.Headers.GetValues("Set-Cookie").Single());
    }
}
