/*
 * Describes a user looked up by id: identity, email, account kind and granted role names.
 */
using Solo.Butler.Authorization.Models;

namespace Solo.Butler.Api.Identity.Info;

public sealed class UserInfo
{
    public required Guid Id { get; set; }
    public required string Username { get; set; }
    public required string Email { get; set; }
    public required AccountType AccountType { get; set; }
    public required IEnumerable<string> Roles { get; set; }
}
