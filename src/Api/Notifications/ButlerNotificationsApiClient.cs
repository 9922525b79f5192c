/*
 * Subscribes a user to notifications by posting the request as JSON, with the caller's
 * authorization cookies added for the client's base address.
 */
using System.Net.Http.Json;
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;
using Solo.Butler.Extensions;

namespace Solo.Butler.Api.Notifications;

internal sealed class ButlerNotificationsApiClient
    (HttpClient httpClient, ILogger<ButlerNotificationsApiClient> logger) : IButlerNotificationsApiClient
{
    public async Task SubscribeAsync(
        AuthorizationContext context,
        SubscribeToNotificationsRequest request,
        CancellationToken ct = default)
    {
        // HTTP failures, including non-success statuses raised by EnsureSuccessStatusCode, are
        // logged and swallowed, so the caller gets no failure signal. Cancellation and other
        // exception types still propagate.
        try
        {
            using var message = new HttpRequestMessage(HttpMethod.Post, "api/user/notifications/subscribe")
            {
                Content = JsonContent.Create(request)
            };
            message.Headers.AddAuthorizationCookies(httpClient.BaseAddress, context);
            using var response = await httpClient.SendAsync(message, ct);
            response.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException exception)
        {
            logger.LogError("{error}: {exception}", ContractResources.PublicKeyError, exception);
        }
    }
}
