/*
 * Resolves the public base URI, preferring the configured value and otherwise deriving it from the
 * current HTTP request.
 */
using System;
using Microsoft.AspNetCore.Http;
using Solo.Butler.Api;

namespace Solo.Butler.Common;

sealed class ButlerPublicHostResolver(
    IButlerContext butlerContext,
    IHttpContextAccessor contextAccessor) : IButlerPublicHostResolver
{
    public Uri GetPublicHost()
    {
        var publicHost = butlerContext.Options.PublicHost;

        if (publicHost is not null)
        {
            return publicHost;
        }
        
        var scheme = contextAccessor.HttpContext.Request.Scheme;
        var host = contextAccessor.HttpContext.Request.Host;
        
        return new Uri($"{scheme}://{host}/butler/");
    }
}
