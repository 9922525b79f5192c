using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;

namespace Solo.Butler.Api.Notifications;

internal sealed class FakeButlerNotificationsApiClient : IButlerNotificationsApiClient
{
    public Task SubscribeAsync(
        AuthorizationContext context,
        SubscribeToNotificationsRequest request,
        CancellationToken ct = default)
        => Task.CompletedTask;
}
