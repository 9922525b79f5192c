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
        // The context's cookies go onto this request alone, so the subscription is made for its user.
        using var message = new HttpRequestMessage(HttpMethod.Post, Routes.Public.SubscribeToNotifications)
        {
            Content = JsonContent.Create(request)
        };
        message.Headers.AddAuthorizationCookies(this._httpClient.BaseAddress, context);
        using var response = await this._httpClient.SendAsync(message, ct);

        // Failures come back as a failed ButlerResult rather than an exception; the response is
        // disposed once this has been read.
        return await response.ReadAsResultAsync(ct);
    }
}
