/*
 * Decides whether a token is acceptable from its "typ" header, its account-type claim and its
 * audiences. For "at+jwt" Service tokens, the audiences must match the OAuth resource, client_id
 * must equal sub, and the only scope claim must be that resource. Other Service tokens need a GUID
 * user id and a login provider, with no client_id or scope claims. Any other account type that is
 * accepted ends in the legacy audience check.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Common;

public static class ServiceTokenAudienceValidator
{
    public static bool Validate(
        IEnumerable<string> audiences,
        SecurityToken securityToken,
        string legacyAudience,
        IEnumerable<string> legacyAdditionalAudiences,
        string oauthResource)
    {
        var (tokenType, claims) = securityToken switch
        {
            JwtSecurityToken jwt => (jwt.Header.Typ, jwt.Claims),
            JsonWebToken jsonWebToken => (jsonWebToken.Typ, jsonWebToken.Claims),
            _ => (null, null)
        };

        // Any token that is neither of the two JWT classes yields null claims and is rejected.
        if (claims is null)
        {
            return false;
        }

        var accountType = claims.FirstOrDefault(x => x.Type == Claims.AccountType)?.Value;
        var audienceValues = audiences.ToArray();

        if (string.Equals(tokenType, "at+jwt", System.StringComparison.OrdinalIgnoreCase))
        {
            if (accountType == "Service")
            {
                if (!string.IsNullOrWhiteSpace(oauthResource) &&
                    WellKnown.ButlerAudiences.Matches(audienceValues, oauthResource))
                {
                    var clientId = claims.FirstOrDefault(x => x.Type == "client_id")?.Value;

                    if (!string.IsNullOrEmpty(clientId) &&
                        claims.FirstOrDefault(x => x.Type == "sub")?.Value == clientId &&
                        claims.Where(x => x.Type == "scope").Select(x => x.Value)
                            .SequenceEqual([oauthResource]))
                    {
                        return true;
                    }
                }

                return false;
            }

            // For at+jwt, only User accounts reach the legacy check; Integration and missing
            // account types are rejected here.
            if (accountType != "User")
            {
                return false;
            }
        }
        else
        {
            if (accountType == "Service")
            {
                if (claims.Any(x => x.Type == Claims.UserId && System.Guid.TryParse(x.Value, out _)) &&
                    claims.Any(x => x.Type == Claims.LoginProvider) &&
                    claims.All(x => x.Type is not ("client_id" or "scope")))
                {
                    return true;
                }

                return false;
            }

            if (accountType is not ("User" or "Integration"))
            {
                return false;
            }
        }

        // Passes when no legacy audience is configured at all, or when any token audience equals
        // the legacy audience or one of the additional ones.
        return string.IsNullOrWhiteSpace(legacyAudience) && !legacyAdditionalAudiences.Any() ||
            audienceValues.Any(audience => audience == legacyAudience || legacyAdditionalAudiences.Contains(audience));
    }
}
