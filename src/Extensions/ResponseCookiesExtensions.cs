/*
 * Validates a JWT and stores it in an HttpOnly, same-site-strict, essential response cookie that
 * expires one day after the token's exp claim. The methods differ in cookie name (supplied by the
 * caller or CustomCookies.ButlerAuthToken) and in how exp is read: from the async validation
 * result's claim dictionary, or through GetExpirationTime on the principal returned by synchronous
 * validation.
 */
using System.IdentityModel.Tokens.Jwt;
using Microsoft.AspNetCore.Http;
using Microsoft.IdentityModel.Tokens;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Extensions;

public static class ResponseCookiesExtensions
{
    internal static async Task AddAuthTokenAsync(this IResponseCookies self, TokenValidationParameters parameters, 
        string cookieName, string token)
    {
        var validator = new JwtSecurityTokenHandler();
        var validationResult = await validator.ValidateTokenAsync(token, parameters);
        // Claims is keyed by claim type with object values, so exp is turned into a string before
        // being parsed as Unix seconds; Single throws if the key is absent.
        DateTime exp =  LocalTimeConverter.UnixToLocal(long.Parse(validationResult.Claims.Single(x => x.Key == JwtClaimNames.Exp).Value.ToString()!));
        
        // A token expiring at 12:00 gets a cookie lasting until 12:00 the next day; the local
        // DateTime is converted using the machine's offset.
        self.Append(cookieName, token, new CookieOptions
        {
            HttpOnly = true, 
            SameSite = SameSiteMode.Strict, 
            IsEssential = true,
            Expires = new DateTimeOffset(exp.AddDays(1))
        });
    }
    
    public static async Task AddButlerAuthTokenAsync(this IResponseCookies self, string token, 
        TokenValidationParameters parameters)
    {
        var validator = new JwtSecurityTokenHandler();
        var validationResult = await validator.ValidateTokenAsync(token, parameters);
        DateTime exp =  LocalTimeConverter.UnixToLocal(long.Parse(validationResult.Claims.Single(x => x.Key == JwtClaimNames.Exp).Value.ToString()!));
        
        self.Append(CustomCookies.ButlerAuthToken, token, new CookieOptions
        {
            HttpOnly = true, 
            SameSite = SameSiteMode.Strict, 
            IsEssential = true,
            Expires = new DateTimeOffset(exp.AddDays(1))
        });
    }
    
    public static void AddButlerAuthToken(this IResponseCookies self, string token, 
        TokenValidationParameters parameters)
    {
        var validator = new JwtSecurityTokenHandler();
        // ValidateToken throws when the token fails validation, so no cookie is appended in that
        // case.
        var principal = validator.ValidateToken(token, parameters, out var securityToken);
        var exp =  principal.GetExpirationTime();
        
        self.Append(CustomCookies.ButlerAuthToken, token, new CookieOptions
        {
            HttpOnly = true, 
            SameSite = SameSiteMode.Strict, 
            IsEssential = true,
            Expires = new DateTimeOffset(exp.AddDays(1))
        });
    }
}
