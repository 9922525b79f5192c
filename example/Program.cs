// A minimal service that signs its users in through Solo.Butler.
using System.Security.Claims;
using Solo.Butler.Endpoints;
using Solo.Butler.Extensions;
using Solo.Butler.Middlewares;

// The content root is the app's output folder, so configuration files are found there whatever the
// working directory is.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
builder.Services.AddButler(builder.Configuration);

var app = builder.Build();
// Registered before UseAuthentication, so it handles the request's cookies before any scheme reads
// them.
app.UseMiddleware<AuthenticationCookieMiddleware>();
app.UseAuthentication();
app.UseAuthorization();

app.MapButlerLogin();
app.MapButlerCodeExchange();
app.MapButlerRoutes();
app.MapButlerPublicHost();
app.MapLogout();
#pragma warning disable CS0618 // the obsolete type endpoint is still part of the library
app.MapAuthenticationType();
#pragma warning restore CS0618

// The user comes from the authenticated request, and a missing claim yields null;
// RequireAuthorization rejects unauthenticated callers.
app.MapGet("/api/me", (ClaimsPrincipal user) => new
{
    userId = user.FindFirst("user_id")?.Value,
    name = user.Identity?.Name,
    accountType = user.FindFirst("account_type")?.Value,
}).RequireAuthorization();

app.Run();
