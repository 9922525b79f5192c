/*
 * Wraps a single JWT string, returned from a credentials login.
 */
namespace Solo.Butler.Api.Common.Tokens;

public sealed class TokenResponse
{
    public required string Jwt { get; set; }
}
