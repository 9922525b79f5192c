/*
 * Runs as an MVC authorization filter that skips endpoints with AllowAnonymousAttribute and
 * answers 401 when the user fails IsAuthenticated. Otherwise it hands the context to HandleAsync,
 * whose default calls the synchronous Handle. Subclasses override either hook and block a request
 * by setting context.Result.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Solo.Butler.Extensions;

namespace Solo.Butler.Authorization;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
public abstract class AuthorizationFilterAttributeBase : Attribute, IAsyncAuthorizationFilter
{
    public virtual async Task OnAuthorizationAsync(AuthorizationFilterContext context)
    {
        if (context.ActionDescriptor.EndpointMetadata.OfType<AllowAnonymousAttribute>().Any())
            return;

        if (!context.HttpContext.User.IsAuthenticated())
        {
            context.Result = new UnauthorizedResult();
            return;
        }

        await HandleAsync(context);
    }

    protected virtual void Handle(AuthorizationFilterContext context)
    {
    }

    protected virtual Task HandleAsync(AuthorizationFilterContext context)
    {
        Handle(context);
        return Task.CompletedTask;
    }
}
