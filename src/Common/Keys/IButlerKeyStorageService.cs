namespace Solo.Butler.Common.Keys;

/// <summary>
/// Сервис для работы с ключами шифрования.
/// </summary>
public interface IButlerKeyStorageService
{
	/// <summary>
	/// Возвращает публичный ключ шифрования.
	/// </summary>
	/// <returns>Ключ шифрования.</returns>
	Task<string> GetPublicKeyAsync(CancellationToken ct = default);
}
