/*
 * Policy name constants, each string equal to its constant's name.
 */
namespace Solo.Butler.Common.WellKnown;

public static class ButlerPolicy
{
    public const string UsersOnly = nameof(UsersOnly);
    public const string IntegrationAccountsOnly = nameof(IntegrationAccountsOnly);
}
