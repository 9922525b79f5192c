namespace Solo.Butler.Common;

/// <summary>
/// Collection of public custom cookie names.
/// </summary>
public static class CustomCookies
{
	/// <summary>
	/// Token that is used to authenticate with Solo Butler.
	/// </summary>
	public const string AuthToken = "solo_authToken";

	/// <summary>
	/// Value to be passed to custom XSRF header.
	/// </summary>
	public const string Xsrf = "solo_xsrf";
}
