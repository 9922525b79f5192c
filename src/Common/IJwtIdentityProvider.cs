/*
 * Contract for turning a JWT string into identity info, or null.
 */
using Solo.Butler.Common.Models;

namespace Solo.Butler.Common;

public interface IJwtIdentityProvider
{
    public TokenIdentityInfo? Get(string jwt);
}
