/*
 * Record with one email, checked for email format and a 255-character limit.
 */
using System.ComponentModel.DataAnnotations;

namespace Solo.Butler.Api.Identity.PasswordReset;

public sealed record RequestPasswordResetRequest(
    [property: EmailAddress]
    [property: StringLength(255)]
    string Email);
