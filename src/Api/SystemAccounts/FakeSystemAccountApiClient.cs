using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Exceptions;


namespace Solo.Butler.Api.SystemAccounts;

/// <inheritdoc/>
internal sealed class FakeSystemAccountApiClient : IButlerSystemAccountApiClient
{
    
    /// <inheritdoc/>
    public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(string token, CancellationToken ct = default)
        => new RefreshTokenResponse()
        {
            Token = token,
            TokenLifetime = TimeSpan.MaxValue
        };
}
