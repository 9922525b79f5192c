using Microsoft.Extensions.DependencyInjection;

namespace Solo.Butler.Common;

/// <summary>
/// Контракт для получения уникальных имен для куки для разных городских сервисов
/// </summary>
public interface ICookieNameProvider
{
    /// <summary>
    /// Получить уникальное имя куки для текущего сервиса
    /// </summary>
    /// <returns>Имя куки</returns>
    string GetCurrent();

    /// <summary>
    /// Получить уникальное имя куки для стороннего сервиса
    /// </summary>
    /// <param name="serviceId"></param>
    /// <returns>Имя куки</returns>
    string Get(Guid serviceId);
}
