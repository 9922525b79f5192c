// Plain stand-in for the sign-in server (Butler), not the real one: it lets the library's real
// mode run here. Accounts and OAuth clients come from appsettings.json; tokens are RS256 JWTs
// signed with a key made at start.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace ButlerServer;

/// <summary>
/// A user or system account of the stand-in.
/// </summary>
public sealed class Account
{
    public Guid Id { get; set; }
    public string Login { get; set; } = "";
    public string Password { get; set; } = "";
    public string Email { get; set; } = "";
    public string[] Roles { get; set; } = [];
    public string AccountType { get; set; } = "User";
}

/// <summary>
/// An OAuth client that may use the client-credentials grant.
/// </summary>
public sealed class Client
{
    public string ClientId { get; set; } = "";
    public string ClientSecret { get; set; } = "";
}

/// <summary>
/// The "Butler" section of appsettings.json.
/// </summary>
public sealed class ButlerServerSettings
{
    public int TokenLifetimeSeconds { get; set; } = 3600;
    public string AuthenticationType { get; set; } = "Jwt";
    public string[] AuthenticationMethods { get; set; } = [];

    /// <summary>
    /// An old server has no getAuthenticationMethods route.
    /// </summary>
    public bool LegacyServer { get; set; }
    public Account[] Users { get; set; } = [];
    public Account[] SystemAccounts { get; set; } = [];
    public Client[] Clients { get; set; } = [];
}

/// <summary>
/// Signs, reads and revokes the stand-in's tokens.
/// </summary>
public sealed class ButlerTokens
{
    private readonly RSA _rsa = RSA.Create(2048);
    private readonly JsonWebTokenHandler _handler = new() { SetDefaultTimesOnTokenCreation = false };
    private readonly ConcurrentDictionary<string, byte> _revoked = new();
    private readonly RsaSecurityKey _key;

    public ButlerTokens()
    {
        _key = new RsaSecurityKey(_rsa) { KeyId = Guid.NewGuid().ToString("N") };
    }

    public string PublicKeyPem => _rsa.ExportSubjectPublicKeyInfoPem();

    public object Jwk
    {
        get
        {
            var parameters = _rsa.ExportParameters(false);
            return new
            {
                kty = "RSA", use = "sig", alg = "RS256", kid = _key.KeyId,
                n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent),
            };
        }
    }

    public string Issue(Dictionary<string, object> claims, TimeSpan lifetime, string type = "JWT")
        => _handler.CreateToken(new SecurityTokenDescriptor
        {
            Claims = claims,
            Expires = DateTime.UtcNow + lifetime,
            TokenType = type,
            SigningCredentials = new SigningCredentials(_key, SecurityAlgorithms.RsaSha256),
        });

    /// <summary>
    /// A token for the account, meant for the audience when one is given.
    /// </summary>
    public string IssueFor(Account account, string? audience, TimeSpan lifetime)
    {
        var claims = new Dictionary<string, object>
        {
            ["user_id"] = account.Id.ToString(),
            ["nameid"] = account.Login,
            ["email"] = account.Email,
            ["role"] = account.Roles,
            ["login_provider"] = "Basic",
            ["account_type"] = account.AccountType,
        };
        if (audience is not null)
        {
            claims["aud"] = audience;
        }

        return Issue(claims, lifetime);
    }

    /// <summary>
    /// The token when this server signed it and it was not revoked; else null.
    /// </summary>
    public async Task<JsonWebToken?> ReadAsync(string? token, bool validateLifetime)
    {
        if (string.IsNullOrEmpty(token) || _revoked.ContainsKey(token))
        {
            return null;
        }

        var result = await _handler.ValidateTokenAsync(token, new TokenValidationParameters
        {
            IssuerSigningKey = _key,
            ValidateIssuer = false,
            ValidateAudience = false,
            ValidateLifetime = validateLifetime,
            ClockSkew = TimeSpan.Zero,
        });
        return result.IsValid ? (JsonWebToken)result.SecurityToken : null;
    }

    public void Revoke(string token) => _revoked.TryAdd(token, 0);
}

/// <summary>
/// The stand-in's routes, as the library's WellKnown.Routes and clients call them.
/// </summary>
public static class ButlerServerApp
{
    private record LoginRequest(string Login, string Password, Guid? TargetServiceId);
    private record CodeRequest(Guid AuthorizationCode);
    private record TokenRequest(string Token);
    private record JwtRequest(string Jwt);
    private record EmailRequest(string Email);
    private record SubscribeRequest(string? InstanceId);

    private const string CookieName = "solo_authToken";

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Services.Configure<ButlerServerSettings>(builder.Configuration.GetSection("Butler"));
        builder.Services.AddSingleton<ButlerTokens>();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));

        var app = builder.Build();
        var settings = app.Services.GetRequiredService<IOptions<ButlerServerSettings>>().Value;
        var tokens = app.Services.GetRequiredService<ButlerTokens>();
        var codes = new ConcurrentDictionary<Guid, (Account Account, Guid? Target)>();
        var lifetime = TimeSpan.FromSeconds(settings.TokenLifetimeSeconds);

        // The service routes for users need a bearer token that this server signed.
        app.Use(async (context, next) =>
        {
            string bearer = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path.StartsWithSegments("/service/api/v1/user")
                && (!bearer.StartsWith("Bearer ") || await tokens.ReadAsync(bearer["Bearer ".Length..], true) is null))
            {
                await Failure(401, "A bearer token of this server is required.").ExecuteAsync(context);
                return;
            }

            await next(context);
        });

        app.MapGet("service/api/v1/publicKey", () => new { key = tokens.PublicKeyPem });

        app.MapPost("public/api/v1/user/login", (LoginRequest request) =>
        {
            if (Find(settings.Users, request.Login, request.Password) is not { } account)
            {
                return Failure(401, "Wrong login or password.");
            }

            var code = Guid.NewGuid();
            codes[code] = (account, request.TargetServiceId);
            return Results.Json(new { authorizationCode = code });
        });

        foreach (var prefix in new[] { "public", "service" })
        {
            app.MapPost($"{prefix}/api/v1/user/exchangeAuthorizationCode", (CodeRequest request) =>
                codes.TryRemove(request.AuthorizationCode, out var login)
                    ? Results.Json(new { token = tokens.IssueFor(login.Account, login.Target?.ToString(), lifetime) })
                    : Failure(400, "Unknown or used authorization code."));

            app.MapPost($"{prefix}/api/v1/user/refreshToken", (TokenRequest request) => RefreshAsync(request.Token, settings.Users));
        }

        app.MapPost("public/api/v1/user/logout", (HttpRequest request) => LogoutAsync(request.Cookies[CookieName]));
        app.MapPost("service/api/v1/user/initiateLogout", (JwtRequest request) => LogoutAsync(request.Jwt));

        app.MapGet("public/api/v1/user/info", async (HttpContext context) =>
        {
            var token = await tokens.ReadAsync(context.Request.Cookies[CookieName], true);
            return token is null ? Failure(401, "Not signed in.") : Info(AccountOf(token, settings.Users));
        });
        app.MapGet("service/api/v1/user/info", (Guid userId) => Info(settings.Users.FirstOrDefault(x => x.Id == userId)));

        app.MapPost("service/api/v1/user/requestPasswordReset", (EmailRequest request) =>
            string.IsNullOrWhiteSpace(request.Email) ? Failure(400, "An e-mail is required.") : Results.StatusCode(202));

        app.MapGet("public/api/v1/user/getAuthenticationType", () => Results.Json(settings.AuthenticationType));
        app.MapGet("public/api/v1/user/getAuthenticationMethods", () => settings.LegacyServer
            ? Failure(404, "Not found.")
            : Results.Json(new { methods = settings.AuthenticationMethods }));

        app.MapPost("public/api/v1/user/notifications/subscribe", async (HttpRequest http, SubscribeRequest request) =>
            await tokens.ReadAsync(http.Cookies[CookieName], true) is null ? Failure(401, "Not signed in.")
                : string.IsNullOrWhiteSpace(request.InstanceId) ? Failure(400, "instanceId is required.") : Results.NoContent());

        app.MapPost("service/api/v1/account/login", (LoginRequest request) =>
            Find(settings.SystemAccounts, request.Login, request.Password) is { } account
                ? Results.Json(new { jwt = tokens.IssueFor(account, null, lifetime) })
                : Failure(401, "Wrong login or password."));
        app.MapPost("service/api/v1/account/refreshToken", (TokenRequest request) => RefreshAsync(request.Token, settings.SystemAccounts));

        // OpenID Connect Discovery also requires fields such as authorization_endpoint,
        // response_types_supported, subject_types_supported and
        // id_token_signing_alg_values_supported, which a conforming server publishes. This stub
        // gives only issuer, jwks_uri and token_endpoint.
        app.MapGet(".well-known/openid-configuration", (HttpContext context) =>
        {
            var issuer = Issuer(context);
            return new { issuer, jwks_uri = issuer + ".well-known/jwks", token_endpoint = issuer + "connect/token" };
        });
        app.MapGet(".well-known/jwks", () => new { keys = new[] { tokens.Jwk } });
        app.MapPost("connect/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            // The OAuth2 standard has a token endpoint accept client credentials in an HTTP Basic
            // Authorization header and return failures with an error field. This stub reads the
            // client id and secret only from the form and answers failures with a message field
            // instead.
            if (form["grant_type"] != "client_credentials")
            {
                return Failure(400, "Only client_credentials is supported.");
            }

            var client = settings.Clients.FirstOrDefault(x => x.ClientId == form["client_id"] && x.ClientSecret == form["client_secret"]);
            if (client is null)
            {
                return Failure(401, "Unknown client or wrong secret.");
            }

            string scope = form["scope"].ToString();
            var token = tokens.Issue(new Dictionary<string, object>
            {
                ["iss"] = Issuer(context),
                ["sub"] = client.ClientId,
                ["client_id"] = client.ClientId,
                ["scope"] = scope,
                ["aud"] = scope,
                ["account_type"] = "Service",
            }, lifetime, "at+jwt");
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = settings.TokenLifetimeSeconds });
        });

        return app;

        async Task<IResult> RefreshAsync(string token, Account[] accounts)
        {
            var read = await tokens.ReadAsync(token, false);
            if (read is null || AccountOf(read, accounts) is not { } account)
            {
                return Failure(401, "The token was not signed here or was logged out.");
            }

            return Results.Json(new { token = tokens.IssueFor(account, read.Audiences.FirstOrDefault(), lifetime), tokenLifetime = lifetime });
        }

        async Task<IResult> LogoutAsync(string? token)
        {
            if (await tokens.ReadAsync(token, false) is null)
            {
                return Failure(401, "The token was not signed here or was logged out.");
            }

            tokens.Revoke(token!);
            return Results.NoContent();
        }
    }

    private static Account? Find(Account[] accounts, string login, string password)
        => accounts.FirstOrDefault(x => (x.Login == login || x.Email == login) && x.Password == password);

    private static Account? AccountOf(JsonWebToken token, Account[] accounts)
        => token.TryGetPayloadValue("user_id", out string userId) ? accounts.FirstOrDefault(x => x.Id.ToString() == userId) : null;

    private static IResult Info(Account? account) => account is null
        ? Failure(404, "No such user.")
        : Results.Json(new { id = account.Id, username = account.Login, email = account.Email, accountType = account.AccountType, roles = account.Roles });

    private static IResult Failure(int status, string message) => Results.Json(new { message }, statusCode: status);

    private static string Issuer(HttpContext context) => $"{context.Request.Scheme}://{context.Request.Host}/";
}
