using Solo.Butler.Authorization.Models;
using Solo.Butler.Common.Models;

namespace Solo.Butler.Common.Jwt;

/// <summary>
/// Gives the fake user (the one FakeUserApiClient returns) for any token.
/// </summary>
internal sealed class FakeJwtIdentityProvider : IJwtIdentityProvider
{
    public TokenIdentityInfo Get(string jwt) => new()
    {
        Id = Guid.Parse("25FA1BD3-8902-49E1-9F8D-74103030ACD7"),
        Username = "test user",
        Email = "sample@mail.ru",
        LoginProvider = "Basic",
        AccountType = AccountType.User,
        Roles = ["Admin"],
    };
}
