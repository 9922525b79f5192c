/*
 * Registers minimal-API endpoints for the Butler integration. Credential login and
 * authorization-code exchange store the returned token in the current auth cookie on success. Two
 * read-only endpoints report host and route information. Failures from the Butler user client
 * become a JSON FailureResponse carrying the error's status code. Each mapping method returns the
 * same builder, so calls can be chained.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Solo.Butler.Api;
using Solo.Butler.Api.Identity.Login;
using Solo.Butler.Common;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using WellKnown = Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Endpoints;

public static class ServiceEndpoints
{
    public static IEndpointRouteBuilder MapButlerLogin(this IEndpointRouteBuilder builder, string route = "/api/butler/login")
    {
        builder.MapPost(route, async (HttpContext context, IButlerContext butlerContext, ICookieNameProvider cookieNameProvider, ITokenValidationParametersFactory parametersFactory, [FromBody] CredentialLoginRequest request, CancellationToken cancellationToken) =>
        {
            // The target service comes from options, not from the request body.
            var authenticationRequest = new AuthenticationRequest()
            {
                Login = request.Login,
                Password = request.Password,
                TargetServiceId = butlerContext.Options.ServiceId
            };
            
            var response = await butlerContext.User.LoginByCredentialsAsync(authenticationRequest, cancellationToken);

            // On failure no cookie is written, and response.Error.Value is read only on this path.
            if (response.Failed)
            {
                return CreateFailureResult(response.Error.Value);
            }
            
            // The cookie is set before the body is written, under the provider's current name; the
            // response then echoes the Butler result and its status code.
            await context.Response.Cookies.AddAuthTokenAsync(parametersFactory.Create(), cookieNameProvider.GetCurrent(), response.Value.Jwt);
            
            return Results.Json(response.Value, statusCode: (int)response.StatusCode);
        });
        
        return builder;
    }

    public static IEndpointRouteBuilder MapButlerCodeExchange(this IEndpointRouteBuilder builder, string route = "/api/butler/exchangeCode")
    {
        builder.MapPost(route, async (HttpContext context, IButlerContext butlerContext, ICookieNameProvider cookieNameProvider, ITokenValidationParametersFactory parametersFactory, [FromQuery] Guid code) =>
        {
            // The code arrives as a query-string GUID, and a non-GUID value is rejected by
            // parameter binding.
            var response = await butlerContext.User.ExchangeAuthorizationCodeAsync(code);

            if (response.Failed)
            {
                return CreateFailureResult(response.Error.Value);
            }
            
            await context.Response.Cookies.AddAuthTokenAsync(parametersFactory.Create(), cookieNameProvider.GetCurrent(), response.Value.Token);

            // Success returns an empty body, since the token travels only in the cookie.
            return Results.Empty;
        });
        
        return builder;
    }
    
    public static IEndpointRouteBuilder MapButlerRoutes(this IEndpointRouteBuilder builder, string route = "/api/butler/routes")
    {
        builder.MapGet(route, async (HttpContext context, IButlerContext butlerContext, IButlerPublicHostResolver resolver) =>
        {
            // PublicHost uses the resolver, so it falls back to the request host when no public
            // host is configured.
            await context.Response.WriteAsJsonAsync(new
            {
                butlerContext.Options.ApiHost,
                PublicHost = resolver.GetPublicHost(),
                Public = WellKnown.Routes.Public.User,
                Mobile = WellKnown.Routes.Mobile.User,
                Tablet = WellKnown.Routes.Tablet.User,
                Collector = WellKnown.Routes.Collector.User
            });
        });
        
        return builder;
    }
    
    public static IEndpointRouteBuilder MapButlerPublicHost(this IEndpointRouteBuilder builder, string route = "/api/butler/publicHost")
    {
        builder.MapGet(route, async (HttpContext context, IButlerPublicHostResolver resolver) =>
        {
            await context.Response.WriteAsJsonAsync(new
            {
                PublicHost = resolver.GetPublicHost()
            });
        });
        
        return builder;
    }    
    
    /// <summary>
    /// Shared by login and code exchange to turn an Error into a JSON body with its HTTP status.
    /// </summary>
    static IResult CreateFailureResult(Error error) => Results.Json(new FailureResponse { Message = error.Message }, statusCode: (int)error.StatusCode);
}
