namespace Solo.Butler.Authentication;

/// <summary>
/// Провайдер аутентификации.
/// </summary>
public interface IAuthenticationProvider
{
	/// <summary>
	/// Возвращает тип аутентификации.
	/// </summary>
	Task<string> GetAuthenticationTypeAsync(CancellationToken ct = default);
}
