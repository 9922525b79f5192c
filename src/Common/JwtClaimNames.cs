namespace Solo.Butler.Common;

/// <summary>
/// Collection of jwt claim names.
/// </summary>
public static class JwtClaimNames
{
	/// <summary>
	/// Id of the authenticated user.
	/// </summary>
	public const string UserId = "user_id";

	/// <summary>
	/// Service or domain that authenticated the user.
	/// </summary>
	public const string LoginProvider = "login_provider";

	/// <summary>
	/// Unique identifier of the JWT.
	/// </summary>
	public const string Jti = "jti";

	/// <summary>
	/// The expiration time on or after which the JWT MUST NOT be accepted for
	/// processing.
	/// </summary>
	public const string Exp = "exp";

	/// <summary>
	/// Sliding expiration time of the authentication cookie.
	/// </summary>
	public const string SlidingExpirationTime = "sliding_exp";
}
