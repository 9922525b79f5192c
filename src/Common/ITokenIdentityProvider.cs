/*
 * Turns a token string into identity info, or null when none can be extracted.
 */
using Solo.Butler.Common.Models;

namespace Solo.Butler.Common;

public interface ITokenIdentityProvider
{
    TokenIdentityInfo? ExtractInfo(string jwt);
}
