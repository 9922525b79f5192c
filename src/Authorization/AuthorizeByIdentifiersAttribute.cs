using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Authorization;

/// <summary>
/// Атрибут авторизации по списку идентификаторов пользователей.
/// </summary>
/// <remarks>
/// Учетная запись пользователя должна содержать claim <see cref="Claims.UserId"/> для проверки.
/// </remarks>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
public class AuthorizeByIdentifiersAttribute : Attribute, IAuthorizationFilter
{
	private readonly string[] _allowedIds;

	/// <inheritdoc cref="AuthorizeByIdentifiersAttribute"/>
	public AuthorizeByIdentifiersAttribute(params string[] allowedIds)
	{
		_allowedIds = allowedIds;
	}

	/// <inheritdoc/>
	public void OnAuthorization(AuthorizationFilterContext context)
	{
		var user = context.HttpContext.User;

		if (user.Identity?.IsAuthenticated != true)
		{
			context.Result = new Microsoft.AspNetCore.Mvc.UnauthorizedResult();
			return;
		}

		// Ids are compared as exact, case-sensitive strings, so a differently cased GUID does not
		// match.
		var userId = user.FindFirst(Claims.UserId)?.Value;

		// With no ids passed the list is empty and every authenticated user gets 403.
		if (userId == null || !_allowedIds.Contains(userId))
		{
			context.Result = new Microsoft.AspNetCore.Mvc.ForbidResult();
			return;
		}
	}
}
