using System;

/// <summary>
/// Unix time (whole seconds since 1970-01-01 UTC) as the game stores it.
/// </summary>
public static class TimeUtil
{
    static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static uint UtcNowInUnix()
    {
        return ConvertDateTimeToUnix(DateTime.UtcNow);
    }

    public static DateTime ConvertUnixToDateTime(uint unixTime)
    {
        return s_epoch.AddSeconds(unixTime);
    }

    /// <summary>
    /// A local time is turned to UTC first; an unspecified one is taken as UTC. Times before 1970
    /// give 0.
    /// </summary>
    public static uint ConvertDateTimeToUnix(DateTime time)
    {
        if (time.Kind == DateTimeKind.Local)
        {
            time = time.ToUniversalTime();
        }
        double seconds = (time.Ticks - s_epoch.Ticks) / (double)TimeSpan.TicksPerSecond;
        return seconds <= 0 ? 0u : seconds >= uint.MaxValue ? uint.MaxValue : (uint)seconds;
    }
}
