/*
 * Supplies the response listing allowed authentication methods, asynchronously and cancellable.
 */
using Solo.Butler.Api.Identity;

namespace Solo.Butler.Authentication;

public interface IAuthenticationMethodsProvider
{
    Task<AuthenticationMethodsResponse> GetAuthenticationMethodsAsync(CancellationToken ct = default);
}
