using Microsoft.Extensions.DependencyInjection;

namespace Solo.Butler.Common;

/// <summary>
/// Определение хоста, с которого был запущен городской сервис. Для вычисления хоста будут использованы заголовки
/// </summary>
public interface IButlerPublicHostResolver
{
    /// <summary>
    /// Отдать хост, на который направляет пользователь. Вычисление по значению заголовков ORIGIN и HOST
    /// </summary>
    /// <returns>Хост в виде Uri</returns>
    Uri GetPublicHost();
}
