/*
 * Allows callers whose account-type claim is Service, or is User with a non-null
 * ButlerRequestLogContext.GetProperties result; all others get ForbidResult.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Solo.Butler.Authorization.Models;
using Solo.Butler.Logging;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Authorization;

public sealed class AuthorizeServiceOrAdminDelegationAttribute : AuthorizationFilterAttributeBase
{
    protected override void Handle(AuthorizationFilterContext context)
    {
        ClaimsPrincipal user = context.HttpContext.User;

        // && binds before ||. A missing claim passes null to TryParse, which fails, so the request
        // is forbidden.
        if (!Enum.TryParse<AccountType>(user.FindFirst(Claims.AccountType)?.Value, out var accountType)
            || accountType != AccountType.Service
            && (accountType != AccountType.User || ButlerRequestLogContext.GetProperties(user) is null))
        {
            context.Result = new ForbidResult();
        }
    }
}
