using Solo.Butler.Api.Common;
using Solo.Butler.Api.Notifications.Subscription;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Notifications;

/// <summary>
/// The context passed in decides whose subscriptions may be created. A subscription for any other
/// user ends in a validation or access error.
/// </summary>
public interface IButlerNotificationsApiClient
{
    /// <summary>
    /// Добавить подписку на нотификации без проверки прав пользвоателя
    /// </summary>
    /// <remarks>Допустимо создавать подписки только на уведомления текущего пользователя. Во всех остальных случаях будет выдаваться ошибка валидации или доступа</remarks>
    /// <param name="context">Пользовательский контекст взаимодействий. Нельзя создавать посторонние подписки на уведомления других пользователей</param>
    /// <param name="request">Запрос</param>
    Task<ButlerResult> SubscribeAsync(AuthorizationContext context, SubscribeToNotificationsRequest request,
        CancellationToken ct = default);
}
