/*
 * Forbids authenticated users whose user-id claim is not one of the identifiers given to the
 * constructor.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Authorization;

public class AuthorizeIdentifiersAttribute : AuthorizationFilterAttributeBase
{
	private string[] _allowedIds;

	public AuthorizeIdentifiersAttribute(params string[] allowedIds)
	{
		_allowedIds = allowedIds;
	}

	protected override void Handle(AuthorizationFilterContext context)
	{
		ClaimsPrincipal user = context.HttpContext.User;
		string userId = user.FindFirst(Claims.UserId)?.Value;
		// Matching is exact and case-sensitive, so a missing claim or an empty allowed list always
		// leads to ForbidResult.
		if (userId == null || !_allowedIds.Contains(userId))
		{
			context.Result = new ForbidResult();
		}
	}
}
