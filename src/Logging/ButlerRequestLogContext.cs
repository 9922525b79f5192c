/*
 * Builds logging properties (user id and client id) for a request only when the caller is
 * authenticated and the actor claim names the same client; every other case returns null.
 */
using System.Security.Claims;
using System.Text.Json;
using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Logging;

public static class ButlerRequestLogContext
{
    public const string UserIdProperty = "ButlerUserId";
    public const string ClientIdProperty = "ButlerClientId";

    public static IReadOnlyDictionary<string, object> GetProperties(ClaimsPrincipal user)
    {
        if (user.Identity?.IsAuthenticated != true)
        {
            return null;
        }

        var clientId = user.FindFirst("client_id")?.Value;
        // The user id falls back from the custom user id claim to sub and then to NameIdentifier.
        var userId = user.FindFirst(JwtClaimNames.UserId)?.Value
            ?? user.FindFirst("sub")?.Value
            ?? user.FindFirst(ClaimTypes.NameIdentifier)?.Value;

        if (string.IsNullOrWhiteSpace(clientId) ||
            string.IsNullOrWhiteSpace(userId))
        {
            return null;
        }

        try
        {
            // A missing actor claim parses an empty string, which throws JsonException and so
            // yields null.
            using var actService = JsonDocument.Parse(user.FindFirst(DelegationConstants.ActorClaim)?.Value ?? string.Empty);
            // For example, client_id svc with actor {"sub":"svc"} passes, while {"sub":"other"} or
            // a root that is not an object returns null.
            if (actService.RootElement.ValueKind != JsonValueKind.Object ||
                !actService.RootElement.TryGetProperty("sub", out var actSub) ||
                !string.Equals(actSub.GetString(), clientId, StringComparison.Ordinal))
            {
                return null;
            }
        }
        catch (JsonException)
        {
            return null;
        }

        return new Dictionary<string, object>
        {
            [UserIdProperty] = userId,
            [ClientIdProperty] = clientId,
        };
    }
}
