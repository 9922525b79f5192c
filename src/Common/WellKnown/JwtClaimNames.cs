/*
 * Claim type strings read from JWTs; aud, jti and exp are the registered JWT claim names, and the
 * others are custom.
 */
namespace Solo.Butler.Common.WellKnown;

public static class JwtClaimNames
{
    public const string ClientName = "client_name";
    public const string UserId = "user_id";
    public const string SessionId = "session_id";
    public const string Audience = "aud";
    public const string LoginProvider = "login_provider";
    public const string Jti = "jti";
    public const string Exp = "exp";
    public const string SlidingExpirationTime = "sliding_exp";
    public const string AccountType = "account_type";
}
