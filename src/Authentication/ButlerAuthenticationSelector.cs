using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;

using OpenIddict.Validation.AspNetCore;

namespace Solo.Butler.Authentication;

/// <summary>
/// Picks the scheme behind the "Butler" policy scheme.
/// </summary>
internal static class ButlerAuthenticationSelector
{
	/// <summary>
	/// An OAuth bearer token in the Authorization header goes to OpenIddict validation; any other
	/// request to JwtBearer, which reads the session cookie.
	/// </summary>
	public static string Select(HttpContext context)
	{
		string authorization = context.Request.Headers.Authorization.ToString();

		return authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
			? OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme
			: JwtBearerDefaults.AuthenticationScheme;
	}
}
