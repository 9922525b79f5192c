/*
 * Forbids authenticated users whose account-type claim does not parse to one of the AccountType
 * values given to the constructor.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Solo.Butler.Authorization.Models;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Authorization;

public class AuthorizeAccountTypeAttribute : AuthorizationFilterAttributeBase
{
	private AccountType[] _allowedAccountTypes;

	public AuthorizeAccountTypeAttribute(params AccountType[] allowedAccountTypes)
	{
		_allowedAccountTypes = allowedAccountTypes;
	}

	protected override void Handle(AuthorizationFilterContext context)
	{
		ClaimsPrincipal user = context.HttpContext.User;
		// A missing claim becomes an empty string, which TryParse rejects, so the request is
		// forbidden; an empty allowed list forbids everyone.
		if (!Enum.TryParse<AccountType>(user.FindFirst(Claims.AccountType)?.Value ?? string.Empty, out AccountType accountType)
			|| !_allowedAccountTypes.Contains(accountType))
		{
			context.Result = new ForbidResult();
		}
	}
}
