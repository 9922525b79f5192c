namespace Solo.Butler.Common.Keys;

/// <summary>
/// The key is returned as a Base64 string and must be decoded before use.
/// </summary>
public interface IButlerPublicKeyProvider
{
    /// <summary>
    /// Получить Base64-представление публичного ключа Butler
    /// </summary>
    Task<string> GetAsync(CancellationToken ct = default);
}
