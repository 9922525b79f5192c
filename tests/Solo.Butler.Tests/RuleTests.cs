/*
 * Calls library helpers directly, without starting a service or the Stub. Tokens are built from
 * raw header and payload JSON with alg none, since only their claims and typ matter to the rules
 * under test. The rules covered are audience checks and audience names, and user ids taken from
 * delegation claims for logging. Also covered are the delegation filter attribute, mapping of
 * legacy authentication types, and reading HTTP answers into results. The rest are which user API
 * calls may be retried, token expiry, cookie names, and choosing among several results.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.IdentityModel.JsonWebTokens;
using Solo.Butler.Api.Identity;
using Solo.Butler.Authorization;
using Solo.Butler.Common;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using Solo.Butler.Logging;

namespace Solo.Butler.Tests;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public sealed class RuleTests
{
    private const string UserId = "0b6f2a52-8f1e-4f0e-9a53-1f6c2f0a7a11";
    /// <summary>
    /// A JWT-typed service account token with a GUID user_id and no aud; the theory accepts it with
    /// an empty resource.
    /// </summary>
    private const string ServiceToken = $$"""{"account_type":"Service","user_id":"{{UserId}}","login_provider":"Basic"}""";
    /// <summary>
    /// An OAuth client token whose sub equals client_id and whose scope and aud both name
    /// example.api.
    /// </summary>
    private const string ClientToken = """{"account_type":"Service","sub":"c","client_id":"c","scope":"example.api","aud":"example.api"}""";

    /// <summary>
    /// typ selects the branch: at+jwt is read as an OAuth access token, JWT as a Butler token.
    /// </summary>
    private static JsonWebToken Token(string typ, string payload)
        => new($$"""{"alg":"none","typ":"{{typ}}"}""", payload);

    /// <summary>
    /// Every row uses svc as the service audience and extra as the one additional audience.
    /// ClientToken passes only with resource example.api; another scope, a sub unlike client_id,
    /// another resource or an empty one refuses it. Butler service tokens fail if they carry
    /// client_id or a non-GUID user_id. Integration and User tokens need aud svc or extra, and an
    /// unknown account type fails even with svc.
    /// </summary>
    [Theory]
    [InlineData("at+jwt", ClientToken, "example.api", true)]
    [InlineData("at+jwt", """{"account_type":"Service","sub":"c","client_id":"c","scope":"other.api","aud":"example.api"}""", "example.api", false)]
    [InlineData("at+jwt", """{"account_type":"Service","sub":"d","client_id":"c","scope":"example.api","aud":"example.api"}""", "example.api", false)]
    [InlineData("at+jwt", ClientToken, "other.api", false)]
    [InlineData("at+jwt", ClientToken, "", false)]
    [InlineData("at+jwt", """{"account_type":"Integration"}""", "example.api", false)]
    [InlineData("at+jwt", """{"account_type":"User","aud":"svc"}""", "", true)]
    [InlineData("JWT", ServiceToken, "", true)]
    [InlineData("JWT", $$"""{"account_type":"Service","user_id":"{{UserId}}","login_provider":"Basic","client_id":"c"}""", "", false)]
    [InlineData("JWT", """{"account_type":"Service","user_id":"not-a-guid","login_provider":"Basic"}""", "", false)]
    [InlineData("JWT", """{"account_type":"Integration","aud":"svc"}""", "", true)]
    [InlineData("JWT", """{"account_type":"Integration","aud":"foreign"}""", "", false)]
    [InlineData("JWT", """{"account_type":"Other","aud":"svc"}""", "", false)]
    [InlineData("JWT", """{"account_type":"User","aud":"svc"}""", "", true)]
    [InlineData("JWT", """{"account_type":"User","aud":"extra"}""", "", true)]
    [InlineData("JWT", """{"account_type":"User","aud":"foreign"}""", "", false)]
    public void Audience_validator_takes_each_branch(string typ, string payload, string oauthResource, bool valid)
    {
        var token = Token(typ, payload);

        Assert.Equal(valid, ServiceTokenAudienceValidator.Validate(token.Audiences, token, "svc", ["extra"], oauthResource));
    }

    [Fact]
    public void Audience_validator_lets_any_user_token_through_when_no_audience_is_set_and_reads_JwtSecurityToken_too()
    {
        var user = Token("JWT", """{"account_type":"User","aud":"foreign"}""");
        // With an empty service audience and no extras, a User token passes whatever its aud says.
        Assert.True(ServiceTokenAudienceValidator.Validate(user.Audiences, user, "", [], ""));

        // The same rule must hold for a JwtSecurityToken, so the validator reads both token
        // classes.
        var jwt = new JwtSecurityToken(new JwtHeader { ["typ"] = "at+jwt" }, JwtPayload.Deserialize(ClientToken));
        Assert.True(ServiceTokenAudienceValidator.Validate(["example.api"], jwt, "", [], "example.api"));
    }

    [Fact]
    public void Butler_audiences_name_both_forms_of_butler_and_match_other_resources_exactly()
    {
        // butler.api expands to both Butler and butler.api; any other resource stands only for
        // itself.
        Assert.Equal(["Butler", "butler.api"], ButlerAudiences.ForResource("butler.api"));
        Assert.Equal(["example.api"], ButlerAudiences.ForResource("example.api"));
        Assert.True(ButlerAudiences.Matches(["Butler", "butler.api"], "butler.api"));
        // Matches takes only the resource's own set. The Butler pair matches butler.api, while a
        // duplicated entry, an empty list or a list with an extra audience does not.
        Assert.False(ButlerAudiences.Matches(["butler.api", "butler.api"], "Butler"));
        Assert.False(ButlerAudiences.Matches([], "butler.api"));
        Assert.False(ButlerAudiences.Matches(["example.api", "other.api"], "example.api"));
    }

    /// <summary>
    /// The identity gets authentication type test, which makes ClaimsIdentity.IsAuthenticated true.
    /// </summary>
    private static ClaimsPrincipal Principal(params (string Type, string Value)[] claims)
        => new(new ClaimsIdentity(claims.Select(x => new Claim(x.Type, x.Value)), "test"));

    [Fact]
    public void Delegation_needs_an_act_claim_whose_sub_is_the_client()
    {
        var act = (Type: "act", Value: """{"sub":"c"}""");
        // With client_id c and an act claim whose sub is c, the logged user id is user_id when
        // present, else sub.
        Assert.Equal(UserId, ButlerRequestLogContext.GetProperties(Principal(("client_id", "c"), ("user_id", UserId), act))![ButlerRequestLogContext.UserIdProperty]);
        Assert.Equal("s", ButlerRequestLogContext.GetProperties(Principal(("client_id", "c"), ("sub", "s"), act))![ButlerRequestLogContext.UserIdProperty]);
        // An act sub that differs from client_id, a missing act, or a missing client_id all give
        // null.
        Assert.Null(ButlerRequestLogContext.GetProperties(Principal(("client_id", "c"), ("user_id", UserId), ("act", """{"sub":"d"}"""))));
        Assert.Null(ButlerRequestLogContext.GetProperties(Principal(("client_id", "c"), ("user_id", UserId))));
        Assert.Null(ButlerRequestLogContext.GetProperties(Principal(("user_id", UserId), act)));
        // The same claims on an identity with no authentication type give null, so an
        // unauthenticated principal yields no properties.
        Assert.Null(ButlerRequestLogContext.GetProperties(new ClaimsPrincipal(new ClaimsIdentity([new Claim("client_id", "c"), new Claim("user_id", UserId), new Claim(act.Type, act.Value)]))));
    }

    [Theory]
    [InlineData("Service", false, true)]
    [InlineData("User", true, true)]
    [InlineData("User", false, false)]
    [InlineData("Integration", true, false)]
    public async Task Service_or_admin_delegation_lets_services_and_delegated_users_through(string accountType, bool delegated, bool allowed)
    {
        var claims = new List<(string, string)> { ("account_type", accountType), ("user_id", UserId) };
        if (delegated)
        {
            claims.AddRange([("client_id", "c"), ("act", """{"sub":"c"}""")]);
        }

        // A minimal filter context with no endpoint metadata and no filters is enough to run the
        // attribute on its own.
        var context = new AuthorizationFilterContext(
            new ActionContext(new DefaultHttpContext { User = Principal([.. claims]) }, new RouteData(), new ActionDescriptor { EndpointMetadata = [] }),
            []);
        await new AuthorizeServiceOrAdminDelegationAttribute().OnAuthorizationAsync(context);

        // A null Result means the request may proceed. Service passes alone, User only when
        // delegated, and Integration not even when delegated.
        Assert.Equal(allowed, context.Result is null);
    }

    [Theory]
    [InlineData("""{"legacyType":"Jwt"}""", "Password")]
    [InlineData("""{"legacyType":"Negotiate"}""", "Negotiate")]
    [InlineData("""{"legacyType":"Mixed"}""", "Password,Negotiate")]
    [InlineData("""{"methods":["Sso"],"legacyType":"Jwt"}""", "Sso")]
    public void Authentication_methods_map_the_legacy_type_unless_methods_are_given(string json, string methods)
    {
        // JsonSerializerOptions.Web reads the lowercase property names case-insensitively.
        var response = JsonSerializer.Deserialize<AuthenticationMethodsResponse>(json, JsonSerializerOptions.Web)!;

        // Jwt maps to Password, Negotiate to itself, and Mixed to both; an explicit methods array
        // wins over legacyType.
        Assert.Equal(methods, string.Join(",", response.Methods));
        // An unknown legacy type fails during deserialization rather than giving an empty list.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<AuthenticationMethodsResponse>("""{"legacyType":"Kerberos"}""", JsonSerializerOptions.Web));
    }

    private enum Color { Red, Green }

    private static HttpResponseMessage Response(HttpStatusCode status, string body)
        => new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    [Fact]
    public async Task Results_read_values_with_guids_and_string_enums_and_errors_from_the_body()
    {
        // The result keeps the response's own status, here 201, along with the parsed value.
        var value = await Response(HttpStatusCode.Created, $$"""{"id":"{{UserId}}","color":"Green"}""").ReadAsResultAsync<Dictionary<string, JsonElement>>();
        Assert.Equal((HttpStatusCode.Created, "Green"), (value.StatusCode, value.Value["color"].GetString()));
        Assert.Null(value.Error);
        // A string enum is read from its name, and a GUID from its uppercase text.
        Assert.Equal(Color.Green, (await Response(HttpStatusCode.OK, "\"Green\"").ReadAsResultAsync<Color>()).Value);
        Assert.Equal(Guid.Parse(UserId), (await Response(HttpStatusCode.OK, $"\"{UserId.ToUpperInvariant()}\"").ReadAsResultAsync<Guid>()).Value);

        // On a failing status the message field of the body becomes the error, paired with that
        // status.
        var failed = await Response(HttpStatusCode.Conflict, """{"message":"taken"}""").ReadAsResultAsync<Guid>();
        Assert.Equal(new Error(HttpStatusCode.Conflict, "taken"), failed.Error);

        // A body that is not JSON still gives a failed result with the status and a non-empty
        // message instead of throwing.
        var unreadable = await Response(HttpStatusCode.BadGateway, "<html>").ReadAsResultAsync();
        Assert.True(unreadable.Failed);
        Assert.Equal(HttpStatusCode.BadGateway, unreadable.StatusCode);
        Assert.NotEmpty(unreadable.Error!.Value.Message);
    }

    /// <summary>
    /// Only relative service paths are kept for retry here: GET refreshToken and POST user/info.
    /// POST requestPasswordReset, the refreshToken path as an absolute address, and the public
    /// route with a leading slash are not retried.
    /// </summary>
    [Theory]
    [InlineData("GET", "service/api/v1/user/refreshToken", true)]
    [InlineData("POST", "service/api/v1/user/info", true)]
    [InlineData("POST", "service/api/v1/user/requestPasswordReset", false)]
    [InlineData("POST", "http://butler/service/api/v1/user/refreshToken", false)]
    [InlineData("POST", "/public/api/v1/user/refreshToken", false)]
    public void Only_posts_that_must_not_repeat_are_kept_from_retrying(string method, string uri, bool retry)
    {
        // RelativeOrAbsolute lets both the relative paths and the absolute address become a Uri.
        var request = new HttpRequestMessage(new HttpMethod(method), new Uri(uri, UriKind.RelativeOrAbsolute));

        Assert.Equal(retry, ServiceCollectionExtensions.ShouldRetryUserApiRequest(request));
    }

    private static ClaimsPrincipal Expiring(DateTime exp, DateTime? sliding = null)
    {
        // DateTimeOffset takes the local offset of the Local time it wraps, so the Unix seconds
        // match the same instant as now.
        var claims = new List<(string, string)> { ("exp", new DateTimeOffset(exp).ToUnixTimeSeconds().ToString()) };
        if (sliding is { } value)
        {
            claims.Add(("sliding_exp", new DateTimeOffset(value).ToUnixTimeSeconds().ToString()));
        }

        return Principal([.. claims]);
    }

    [Fact]
    public void Expiry_takes_exp_and_the_sliding_expiry_and_counts_a_missing_principal_as_expired()
    {
        // One now is passed to every check so the assertions do not race the clock.
        var now = DateTime.Now;

        Assert.False(Expiring(now.AddMinutes(5)).HasExpired(now));
        Assert.True(Expiring(now.AddMinutes(-5)).HasExpired(now));
        // A sliding_exp in the past expires the principal even when exp is still ahead, so the
        // earlier of the two decides.
        Assert.True(Expiring(now.AddMinutes(5), now.AddMinutes(-1)).HasExpired(now));
        Assert.False(Expiring(now.AddMinutes(5)).HasExpiredOrNull(now));
        Assert.True(((ClaimsPrincipal?)null).HasExpiredOrNull(now));
        // A lifetime already past reads as zero, not negative. For five minutes ahead the range
        // allows for exp losing its fraction of a second.
        Assert.Equal(TimeSpan.Zero, Expiring(now.AddMinutes(-5)).GetRemainingLifetime(now));
        Assert.InRange(Expiring(now.AddMinutes(5)).GetRemainingLifetime(now), TimeSpan.FromMinutes(4), TimeSpan.FromMinutes(5));
    }

    [Fact]
    public void Cookie_names_are_the_url_safe_base64_of_the_service_id_or_the_common_one()
    {
        var provider = new CookieNameProvider(new ButlerOptions());
        // Default options have no ServiceId, so the common name is used.
        Assert.Equal("solo_authToken", provider.GetCurrent());
        Assert.Equal("AAAAAAAAAAAAAAAAAAAAAA_authToken", provider.Get(Guid.Empty));
        // Sixteen 0xFF bytes encode to 22 slashes-and-w plus == in Base64. Dropping the padding
        // and turning / into _ gives the 22 characters before _authToken.
        Assert.Equal("_____________________w_authToken", provider.Get(Guid.Parse("ffffffff-ffff-ffff-ffff-ffffffffffff")));

        var id = Guid.NewGuid();
        // Setting ServiceId makes GetCurrent return the same name as Get for that id.
        Assert.Equal(provider.Get(id), new CookieNameProvider(new ButlerOptions { ServiceId = id }).GetCurrent());
    }

    [Fact]
    public void First_failed_or_success_picks_the_first_failure_else_the_first_result()
    {
        var first = ButlerResult.Success(HttpStatusCode.OK);
        var failure = ButlerResult.Failure(new Error(HttpStatusCode.NotFound, "missing"));
        var second = ButlerValueResult<int>.Failure(new Error(HttpStatusCode.Conflict, "taken"));

        // Assert.Same proves the chosen instance itself is returned, even when the candidates mix
        // ButlerResult and ButlerValueResult<int>.
        Assert.Same(failure, ButlerResult.FirstFailedOrSuccess(first, failure, second));
        Assert.Same(first, ButlerResult.FirstFailedOrSuccess(first, ButlerResult.Success()));
        // With no results at all there is nothing to pick, and the call throws.
        Assert.Throws<InvalidOperationException>(() => ButlerResult.FirstFailedOrSuccess());
    }
}
