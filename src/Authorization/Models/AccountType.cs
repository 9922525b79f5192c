/*
 * Kinds of account: regular user, integration account or service.
 */
namespace Solo.Butler.Authorization.Models;

public enum AccountType
{
    User,
    Integration,
    Service
}
