/*
 * Forbids authenticated users unless they hold every listed role, not just one of them.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Solo.Butler.Authorization;

public sealed class AuthorizeRolesStrictAttribute(params string[] allowedRoles) : AuthorizationFilterAttributeBase
{
    protected override void Handle(AuthorizationFilterContext context)
    {
        ClaimsPrincipal user = context.HttpContext.User;

        var userRoles = user.FindAll(ClaimTypes.Role).Select(c => c.Value)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // The hash set compares role names case-insensitively. With no roles given, All returns
        // true and the request passes.
        if (!allowedRoles.All(userRoles.Contains))
            context.Result = new ForbidResult();
    }
}
