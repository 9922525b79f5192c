namespace Solo.Butler.Api.Notifications.Subscription;

/// <summary>
/// Запрос на подписку приложения на события, генерируемые системой
/// </summary>
public sealed class SubscribeToNotificationsRequest
{
    /// <summary>
    /// Идентификатор экземпляра приложения
    /// </summary>
    public required string InstanceId { get; set; }
}
