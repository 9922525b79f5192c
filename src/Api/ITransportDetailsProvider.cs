using Microsoft.Extensions.DependencyInjection;

namespace Solo.Butler.Api;

/// <summary>
/// Поставщик данных для транспортных протоколов
/// </summary>
public interface ITransportDetailsProvider
{
    /// <summary>
    /// Нужно ли повторять нерабочие эндпоинты v1
    /// </summary>
    public bool UseObsolete();
}
