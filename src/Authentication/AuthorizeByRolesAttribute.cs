/*
 * Lets an endpoint require any of the listed application roles by joining their enum names into
 * the comma-separated Roles string.
 */
using Microsoft.AspNetCore.Authorization;
using Solo.Butler.Authentication.Models;

namespace Solo.Butler.Authentication;

public sealed class AuthorizeByRolesAttribute : AuthorizeAttribute
{
	public AuthorizeByRolesAttribute(params ApplicationRole[] allowedRoles)
	{
		Roles = string.Join(",", allowedRoles.Select(x => x.ToString()));
	}
}
