/*
 * Returns the same identity for every call and never reads the token. Id, AccountType and Roles
 * come from the FakeUserDefaults section of the options passed in; the username, email and login
 * provider are fixed literals.
 */
using Solo.Butler.Authorization.Models;
using Solo.Butler.Common;
using Solo.Butler.Common.Models;
using Solo.Butler.Options;
using Solo.Butler.Storage.Messages.Enums;

namespace Solo.Butler.Common
{
    internal sealed class FakeTokenIdentityProvider : ITokenIdentityProvider
    {
        private ButlerOptions _butlerOptions;

        public FakeTokenIdentityProvider(ButlerOptions butlerOptions)
        {
            _butlerOptions = butlerOptions;
        }

        /// <summary>
        /// Never returns null, so callers get an identity even for an empty or invalid token.
        /// </summary>
        public TokenIdentityInfo? ExtractInfo(string jwt)
        {
            return new TokenIdentityInfo()
            {
                Id = _butlerOptions.FakeUserDefaults.Id,
                Username = "test",
                Email = "test@example.ru",
                LoginProvider = "Basic",
                AccountType = _butlerOptions.FakeUserDefaults.AccountType,
                Roles = _butlerOptions.FakeUserDefaults.Roles,
            };
        }
    }
}
