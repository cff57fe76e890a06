namespace StratumWin.Controls;

/// <summary>A stored date value, seconds since 1970-01-01 UTC, as the calendar day a date picker shows, and back.</summary>
public static class StoredDate
{
    /// <summary>The calendar day holding <paramref name="seconds"/>.</summary>
    public static DateTime Day(double seconds) =>
        DateTime.SpecifyKind(DateTime.UnixEpoch.AddSeconds(seconds).Date, DateTimeKind.Unspecified);

    /// <summary>The stored value of the start of <paramref name="day"/>.</summary>
    public static double Seconds(DateTime day) =>
        (DateTime.SpecifyKind(day.Date, DateTimeKind.Utc) - DateTime.UnixEpoch).TotalSeconds;
}
