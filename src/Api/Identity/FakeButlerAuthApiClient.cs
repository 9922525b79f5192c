/*
 * Stands in for the identity API client without any network access. It returns a fixed public-key
 * string, null for every token refresh, and a logout that completes at once.
 */
using Solo.Butler.Api.Common;
using Solo.Butler.Api.Identity.RefreshTokens;

namespace Solo.Butler.Api.Identity;

internal sealed class FakeButlerAuthApiClient
{
    public Task<string?> GetPublicKeyAsync(CancellationToken ct = default)
        => Task.FromResult<string?>("test-public-key");

    public Task<RefreshTokenResponse?> RefreshTokenAsync(string token, CancellationToken ct = default)
        => Task.FromResult<RefreshTokenResponse?>(null);

    public Task LogoutAsync(AuthorizationContext authorizationContext, CancellationToken ct = default)
        => Task.CompletedTask;
}
