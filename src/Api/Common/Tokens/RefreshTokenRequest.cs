/*
 * Carries a token to refresh; validation requires one to 300 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Solo.Butler.Api.Common.Tokens;

public sealed class RefreshTokenRequest
{
    [Required]
    [StringLength(300, MinimumLength = 1)]
    public required string Token { get; init; }
}
