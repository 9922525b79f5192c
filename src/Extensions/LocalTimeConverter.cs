/*
 * Converts Unix seconds to local time: 60 becomes the epoch plus one minute, shifted into the
 * machine's time zone.
 */
namespace Solo.Butler.Extensions;

internal static class LocalTimeConverter
{
    public static DateTime UnixToLocal(long unix)
    {
        var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            .AddSeconds(unix);
        return date.ToLocalTime();
    }
}
