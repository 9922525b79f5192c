using Solo.Butler.Api.Services.Responses;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.Services;

/// <summary>
/// GetPublicKeyAsync returns the key wrapped in a result object and does not cache it.
/// </summary>
public interface IButlerServicesApiClient
{
    /// <summary>
    /// Получить публичный ключ сервера Butler
    /// </summary>
    Task<ButlerValueResult<PublicKeyResponse>> GetPublicKeyAsync(
        CancellationToken ct = default);
}
