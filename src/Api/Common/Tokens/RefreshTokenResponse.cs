/*
 * Holds a refreshed token together with how long it stays valid.
 */
namespace Solo.Butler.Api.Common.Tokens;

public sealed class RefreshTokenResponse
{
    public required string Token { get; init; }
    public required TimeSpan TokenLifetime { get; init; }
}
