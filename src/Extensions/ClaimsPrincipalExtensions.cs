/*
 * Reads authentication state and expiry times from a claims principal, converting Unix-second
 * claims to local time through LocalTimeConverter. HasExpired and GetRemainingLifetime build on
 * GetExpirationTime, so they need exactly one numeric expiry claim, or Single and long.Parse
 * throw.
 */
using System.Security.Claims;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Extensions;

public static class ClaimsPrincipalExtensions
{
    public static bool IsAuthenticated(this ClaimsPrincipal principal)
    {
        // True when the primary identity or any other attached identity is authenticated.
        return principal.Identity?.IsAuthenticated == true || principal.Identities.Any(x => x.IsAuthenticated);
    }

    public static bool HasExpired(this ClaimsPrincipal principal, DateTime referenceTime)
    {
        var expire = principal.GetExpirationTime();
        var sliding = principal.GetSlidingExpirationTime();
        
        // A missing sliding claim gives null, and comparing null with a time is false, so only the
        // fixed expiry decides then.
        return expire < referenceTime || sliding < referenceTime;
    }
    
    /// <summary>
    /// A principal that could not be read (null) counts as expired.
    /// </summary>
    public static bool HasExpiredOrNull(this ClaimsPrincipal? principal, DateTime referenceTime)
        => principal is null || principal.HasExpired(referenceTime);

    public static DateTime GetExpirationTime(this ClaimsPrincipal principal)
    {
        return LocalTimeConverter
            .UnixToLocal(long.Parse(principal.Claims.Single(x => x.Type == JwtClaimNames.Exp).Value));
    }
    
    public static TimeSpan GetRemainingLifetime(this ClaimsPrincipal principal, DateTime referenceTime)
    {
        var remaining = principal.GetExpirationTime() - referenceTime;
        
        // Clamps a past expiry to zero: expiry 10:00 against reference 10:05 gives minus five
        // minutes, returned as zero.
        return remaining > TimeSpan.Zero  ? remaining : TimeSpan.Zero;
    }

    public static DateTime? GetSlidingExpirationTime(this ClaimsPrincipal principal)
    {
        var exp = principal.Claims.SingleOrDefault(x => x.Type == JwtClaimNames.SlidingExpirationTime);
        return exp is null
            ? null
            : LocalTimeConverter.UnixToLocal(long.Parse(exp.Value));
    }
}
