/*
 * Maps resource names to audience lists, treating "butler.api" and the Butler identifier's name as
 * the Butler resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solo.Butler.Common.WellKnown;

public static class ButlerAudiences
{
    public static string[] ForResource(string resource)
    {
        if (!IsButler(resource))
        {
            return [resource];
        }

        return [ServiceIdentifier.Butler.ToString(), "butler.api"];
    }

    public static bool IsButler(string audience)
    {
        return audience is "butler.api" or nameof(ServiceIdentifier.Butler);
    }

    public static bool IsButlerResource(IEnumerable<string> audiences)
    {
        var values = audiences.ToArray();
        // Accepts one or two Butler aliases with no repeats, so ["butler.api"] passes but
        // ["butler.api","butler.api"] and an empty list fail.
        return values.Length is > 0 and <= 2 &&
            values.All(IsButler) &&
            values.Distinct(StringComparer.Ordinal).Count() == values.Length;
    }

    public static bool Matches(IEnumerable<string> audiences, string resource)
    {
        if (!IsButler(resource))
        {
            // A non-Butler resource must be the sole audience.
            return audiences.SequenceEqual([resource]);
        }

        return IsButlerResource(audiences);
    }
}
