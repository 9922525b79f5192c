/*
 * Adds user endpoints. An authorized logout clears the local auth cookie, logs the deletion, asks
 * Butler to start logout with the token read from the request, and returns a redirect to the
 * Butler login route. An obsolete endpoint reports the authentication type.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Solo.Butler.Api;
using Solo.Butler.Api.Common;
using Solo.Butler.Authentication;
using Solo.Butler.Common;
using Solo.Butler.Logging;
using WellKnown = Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Endpoints;

public static class UserEndpoints
{
    public static IEndpointRouteBuilder MapLogout(this IEndpointRouteBuilder builder, string route = "/api/user/logout") 
    {
        builder.MapPost(route,
                async (
                    HttpContext context,
                    [FromServices] IButlerContext butlerContext,
                    [FromServices] ICookieNameProvider cookieNameProvider,
                    [FromServices] ILoggerFactory loggerFactory,
                    CancellationToken cancellationToken) =>
                {
                    // Reads the token from the incoming request; authToken stays null when the
                    // cookie is missing, and that null is passed on to
                    // AuthorizationContext.Create.
                    context.Request.Cookies.TryGetValue(cookieNameProvider.GetCurrent(), out var authToken);
                    
                    // Deletion only adds an expiring Set-Cookie header to the response, so the
                    // browser drops the cookie while the request's copy read above stays usable.
                    context.Response.Cookies.Delete(cookieNameProvider.GetCurrent());
                    
                    AuthDiagnostics.LogCookieDeletion(
                        loggerFactory.CreateLogger("Solo.Butler.AuthCookies"),
                        context,
                        "LocalLogout",
                        [cookieNameProvider.GetCurrent()],
                        Microsoft.Extensions.Logging.LogLevel.Information);
                    
                    await butlerContext.User.InitiateLogoutAsync(AuthorizationContext.Create(authToken), cancellationToken);
                    
                    // The redirect is built from the API host, the hash login route and this
                    // service's id.
                    var redirectResponse = Authorization.Responses.RedirectResponse.Create(
                        butlerContext.Options.ApiHost,
                        WellKnown.Routes.Hash.Login,
                        butlerContext.Options.ServiceId);
                    
                    return Results.Json(redirectResponse);
                })
            .RequireAuthorization();
        
        return builder;
    }
    
    [Obsolete("Используйте getAuthenticationMethods Butler и IAuthenticationMethodsProvider.")]
    public static IEndpointRouteBuilder MapAuthenticationType(this IEndpointRouteBuilder builder, string route = "/api/user/authenticationType")
    {
        builder.MapGet(route, async (HttpContext context, IAuthenticationTypeProvider typeProvider, CancellationToken ct) =>
            {
                return await typeProvider.GetAuthenticationTypeAsync(ct);
            })
            ;
        
        return builder;
    }
}
