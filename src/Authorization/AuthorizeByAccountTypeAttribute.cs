/*
 * An MVC authorization filter that lets a request through only when the user is authenticated and
 * the account-type claim parses to the one AccountType given to the attribute. Setting
 * context.Result stops the pipeline; leaving it null allows the action.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;
using Solo.Butler.Authorization.Models;

namespace Solo.Butler.Authorization;

/// <summary>
/// Атрибут авторизации по типам учетной записи.
/// </summary>
/// <remarks>
/// Учетная запись пользователя должна содержать claim <see cref="Claims.AccountType"/> для проверки.
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class AuthorizeByAccountTypeAttribute : Attribute, IAuthorizationFilter
{
	private readonly AccountType _allowedAccountType;

	/// <inheritdoc cref="AuthorizeByAccountTypeAttribute"/>
	public AuthorizeByAccountTypeAttribute(AccountType allowedAccountType)
	{
		_allowedAccountType = allowedAccountType;
	}

	/// <inheritdoc/>
	public void OnAuthorization(AuthorizationFilterContext context)
	{
		var user = context.HttpContext.User;

		// A null Identity or an unauthenticated user gets 401 before any claim is read.
		if (user.Identity?.IsAuthenticated != true)
		{
			context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
			return;
		}

		// A missing claim passes null to TryParse, which fails, so it yields 403 just like a
		// mismatch. TryParse is case-sensitive here and also accepts numeric strings. Several of
		// these attributes on one action each run their own check, so two different types can
		// never both pass.
		if (!Enum.TryParse<AccountType>(user.FindFirst(Claims.AccountType)?.Value, out var accountType) || accountType != _allowedAccountType)
		{
			context.Result = new Microsoft.AspNetCore.Mvc.ForbidResult();
			return;
		}
	}
}
