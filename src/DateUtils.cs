using System;

public static class DateUtils
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Seconds since 1970-01-01 UTC (with fractions); a local time is converted to UTC first.
    /// </summary>
    public static double DateTimeToUnixTime(DateTime dateTime)
    {
        return (dateTime.ToUniversalTime() - UnixEpoch).TotalSeconds;
    }

    /// <summary>
    /// The current local date and time, written the way the player's culture writes them.
    /// </summary>
    public static string GeLocaleDateTimeAsString()
    {
        return DateTime.Now.ToString("g", LocalisationUtils.GetPlayerCulture());
    }
}
