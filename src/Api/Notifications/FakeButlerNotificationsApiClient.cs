/*
 * Implements the notifications client contract without any HTTP call. It reports success for every
 * subscription, whatever the context or request content.
 */
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Notifications;

internal sealed class FakeButlerNotificationsApiClient : IButlerNotificationsApiClient
{
    public Task<ButlerResult> SubscribeAsync(
        AuthorizationContext context,
        SubscribeToNotificationsRequest request,
        CancellationToken ct = default)
        => Task.FromResult(ButlerResult.Success());
}
