using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using System.Net.Http.Json;

namespace Solo.Butler.Api.Notifications;

/// <inheritdoc />
internal sealed class NotificationsApiClient : IButlerNotificationsApiClient
{
    private readonly HttpClient _httpClient;

    /// <summary>
    /// Инициализирует новый экземпляр клиента web API уведомлений.
    /// </summary>
    /// <param name="httpClient">
    /// Http клиент, который будет использоваться для запросов.
    /// </param>
    public NotificationsApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <inheritdoc />
    public async Task<ButlerResult> SubscribeAsync(AuthorizationContext context, SubscribeToNotificationsRequest request, CancellationToken ct = default)
    {
        // The authorization context is accepted but never used here, so the request carries only
        // what the HttpClient already has configured.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Public.SubscribeToNotifications, request, ct);

        // Failures come back as a failed ButlerResult rather than an exception; the response is
        // disposed once this has been read.
        return await response.ReadAsResultAsync(ct);
    }
}
