/*
 * Gives local time as UtcNow plus an offset captured once at class initialization, so later offset
 * changes are not seen.
 */
using System;

internal static class LocalClock
{
    public static TimeSpan LocalOffset;

    static LocalClock()
    {
        LocalOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
    }

    public static DateTime LocalNow()
    {
        return DateTime.UtcNow + LocalOffset;
    }
}
