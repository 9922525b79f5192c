/*
 * Accepts every subscription without a network call, returning success with 204 No Content
 * whatever the context or request.
 */
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Notifications;

/// <inheritdoc/>
internal sealed class FakeNotificationsApiClient : IButlerNotificationsApiClient
{
    /// <inheritdoc/>
    public Task<ButlerResult> SubscribeAsync(AuthorizationContext context, SubscribeToNotificationsRequest request, CancellationToken ct = default)
    {
        return Task.FromResult(ButlerResult.Success(System.Net.HttpStatusCode.NoContent));
    }
}
