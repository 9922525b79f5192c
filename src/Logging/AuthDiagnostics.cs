using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Solo.Butler.Logging;

/// <summary>
/// Log entries about the authentication cookies.
/// </summary>
public static class AuthDiagnostics
{
    /// <summary>
    /// Logs that the named cookies were deleted from the response, with the reason and the request
    /// path.
    /// </summary>
    public static void LogCookieDeletion(
        ILogger logger,
        HttpContext context,
        string reason,
        IEnumerable<string> cookieNames,
        LogLevel level)
    {
        logger.Log(level, "Cookies {CookieNames} deleted ({Reason}) on {Path}",
            string.Join(", ", cookieNames), reason, context.Request.Path);
    }
}
