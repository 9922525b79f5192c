/*
 * Pairs a login and a password; both are required and limited to 255 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Solo.Butler.Api.Identity.Login;

public sealed class CredentialLoginRequest
{
    [Required]
    [StringLength(255)]
    public required string Login { get; init; }

    [Required]
    [StringLength(255)]
    public required string Password { get; init; }
}
