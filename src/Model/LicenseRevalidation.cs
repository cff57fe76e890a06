namespace StratumWin.Model;

// Revalidation cadence, decided from the local clock alone.
public static class LicenseRevalidation
{
    /// <summary>
    /// Polling period for tick checks.
    /// </summary>
    public static readonly TimeSpan Tick = TimeSpan.FromSeconds(60);
    /// <summary>
    /// A wake revalidates after at least this much age, or sooner if the interval is shorter.
    /// </summary>
    public static readonly TimeSpan WakeMinimumAge = TimeSpan.FromHours(1);

    public enum Trigger { Tick, Wake }

    // Expired since the last validation, never validated, or the clock stepped backwards:
    // due at once. Otherwise a tick waits out the interval and a wake the shorter of the
    // interval and the minimum wake age.
    public static bool IsDue(
        Trigger trigger,
        DateTime now,
        DateTime? lastValidatedAt,
        DateTime? expiresAt,
        TimeSpan interval)
    {
        // Expiry is checked first, so a passed expiry forces revalidation even when the last check
        // was recent.
        if (ExpiredSinceLastValidation(expiresAt, lastValidatedAt, now)) return true;
        if (lastValidatedAt is not { } validated) return true;
        var age = now - validated;
        // A negative age means the clock went backwards; revalidate instead of trusting it.
        if (age < TimeSpan.Zero) return true;
        return trigger switch
        {
            Trigger.Tick => age >= interval,
            _ => age >= (WakeMinimumAge < interval ? WakeMinimumAge : interval),
        };
    }

    // Due at the expiry itself: expired once now reaches the expiry and the last validation
    // (if any) happened before it.
    public static bool ExpiredSinceLastValidation(
        DateTime? expiresAt,
        DateTime? lastValidatedAt,
        DateTime now)
    {
        // No expiry, or one still in the future, is never due here.
        if (expiresAt is not { } expiry || expiry > now) return false;
        // A validation taken at or after the expiry already covers it.
        return lastValidatedAt is not { } validated || validated < expiry;
    }
}
