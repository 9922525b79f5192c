/*
 * Every property is required and init-only, so an instance is filled in completely when it is
 * created and cannot change afterwards.
 */
using Solo.Butler.Authorization.Models;

namespace Solo.Butler.Common.Models;

/// <summary>
/// Данные о пользователе, прочитанные из токена.
/// </summary>
public sealed class TokenIdentityInfo
{
    public required Guid Id { get; init; }
    public required string Username { get; init; }
    public required string Email { get; init; }
    public required string LoginProvider { get; init; }
    public required AccountType AccountType { get; init; }
    public required string[] Roles { get; init; }
}
