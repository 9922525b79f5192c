namespace Solo.Butler.Common;

/// <summary>
/// Collection of public custom header names.
/// </summary>
internal static class CustomHeaders
{
	/// <summary>
	/// Url of SPA login page.
	/// </summary>
	public const string LoginUrl = "Solo-LoginUrl";
}
