using Solo.Butler.Api.Common;
using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Api.SystemAccounts;

/// <summary>
/// Набор операций для работы с системными учетными записями.
/// </summary>
public interface IButlerSystemAccountApiClient
{
    /// <summary>
    /// Обновить токен пользователя
    /// </summary>
    Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(
        string token,
        CancellationToken ct = default);
}
