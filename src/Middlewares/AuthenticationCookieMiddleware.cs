/*
 * Reads an authToken query parameter, validates it as a JWT against the injected parameters and,
 * if valid, stores it as an auth cookie under the current cookie name. The request always
 * continues to the next middleware, whether the token is missing, invalid or stored.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Solo.Butler.Common;
using Solo.Butler.Extensions;

namespace Solo.Butler.Middlewares;

public sealed class AuthenticationCookieMiddleware
{
    private RequestDelegate _next;

    public AuthenticationCookieMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, TokenValidationParameters parameters, ICookieNameProvider cookieNameProvider, ILogger<AuthenticationCookieMiddleware> logger)
    {
        context.Request.Query.TryGetValue("authToken", out var queryValues);
        // If the key is absent, the default empty StringValues gives null here; two or more
        // authToken values make SingleOrDefault throw.
        var token = queryValues.SingleOrDefault();

        if (string.IsNullOrWhiteSpace(token))
        {
            await _next(context);
            return;
        }

        var validationResult = await new JwtSecurityTokenHandler().ValidateTokenAsync(token, parameters);

        if (!validationResult.IsValid)
        {
            logger.LogDebug("Query Token not valid");

            await _next(context);
            return;
        }

        logger.LogDebug("Query Token added to cookies");

        await context.Response.Cookies.AddAuthTokenAsync(parameters, cookieNameProvider.GetCurrent(), token);

        await _next(context);
    }
}
