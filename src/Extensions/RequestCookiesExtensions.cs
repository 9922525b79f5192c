/*
 * Attaches an authorization token to an outgoing request as a cookie header, named cookieName or,
 * when that is null, CustomCookies.CommonAuthToken.
 */
using System.Net;
using System.Net.Http.Headers;
using Solo.Butler.Api.Common;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Extensions;

public static class RequestCookiesExtensions
{
    public static void AddAuthorizationCookies(this HttpRequestHeaders headers, Uri uri, 
        AuthorizationContext context, string? cookieName = null)
    {
        var container = new CookieContainer();
        container.Add(uri, new Cookie(cookieName ?? CustomCookies.CommonAuthToken, context.Token));

        headers.Add("cookie", container.GetCookieHeader(uri));
    }
}
