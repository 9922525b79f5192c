using System.ComponentModel.DataAnnotations;

namespace Solo.Butler.Api.Identity.Login;

/// <summary>
/// Login is init-only, but Password and TargetServiceId stay settable after construction. Both
/// strings are required and capped at 255 characters.
/// </summary>
public sealed class AuthenticationRequest
{
    /// <summary>
    /// В зависимости от AuthFlow в конфиге значение в Login может быть различным:
    /// - В случае с OpenID Connect ожидается passwordless вход по коду из почты - логином в нем будет email
    /// - В случае с прямой авторизацией по логину/паролю логином доожет быть и email, и username
    /// </summary>
    [Required]
    [StringLength(255)]
    public required string Login { get; init; }

    [Required]
    [StringLength(255)]
    public required string Password { get; set; }

    /// <summary>
    /// A null value means no target service was given.
    /// </summary>
    public Guid? TargetServiceId { get; set; }
}
