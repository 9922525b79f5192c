/*
 * Obsolete contract that returns the authentication type as one string; the methods provider
 * replaces it.
 */
namespace Solo.Butler.Authentication;

[Obsolete("Используйте IAuthenticationMethodsProvider для выбора способа входа.")]
public interface IAuthenticationTypeProvider
{
    [Obsolete("Используйте IAuthenticationMethodsProvider.GetAuthenticationMethodsAsync для выбора способа входа.")]
    Task<string> GetAuthenticationTypeAsync(CancellationToken ct = default);
}
