/*
 * Checks the pure trial and revalidation rules against a fixed UTC start. It covers how a
 * provisional trial is judged from the wall clock and the used budget, which e-mail strings pass,
 * and when a revalidation falls due.
 */
using StratumWin.Model;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The trial and revalidation rules that the licence gate rests on.</summary>
public class LicensingRulesTests
{
    /// <summary>
    /// A fixed UTC instant keeps every result independent of the machine's clock and time zone.
    /// </summary>
    static readonly DateTime Start = new(2026, 1, 1, 8, 0, 0, DateTimeKind.Utc);

    [Fact]
    public void ProvisionalTrial_CountsTheLargerOfClockAndBudget()
    {
        // The trial runs 24 hours. One hour in, it is Running. With 22 hours of budget used and
        // the clock 5 hours behind the start, 2 hours remain and it is EndingSoon. At 24 hours it
        // has Lapsed, with zero remaining.
        var running = TrialStart.ProvisionalAt(Start, Start.AddHours(1), TimeSpan.Zero);
        Assert.Equal(TrialStart.ProvisionalKind.Running, running.Kind);
        // Setting the clock back does not extend the trial: the used budget counts.
        var clockBack = TrialStart.ProvisionalAt(Start, Start.AddHours(-5), TimeSpan.FromHours(22));
        Assert.Equal(TrialStart.ProvisionalKind.EndingSoon, clockBack.Kind);
        Assert.Equal(TimeSpan.FromHours(2), clockBack.Remaining);
        var lapsed = TrialStart.ProvisionalAt(Start, Start.AddHours(24), TimeSpan.Zero);
        Assert.Equal(TrialStart.ProvisionalKind.Lapsed, lapsed.Kind);
        Assert.Equal(TimeSpan.Zero, lapsed.Remaining);
    }

    /// <summary>
    /// An empty address is acceptable because the field is optional, but it does not count as
    /// given. Doubled dots, two at-signs, a digit in the last label and a space are all refused.
    /// </summary>
    [Theory]
    [InlineData("", true, false)]
    [InlineData("a.b@example.org", true, true)]
    [InlineData("a..b@example.org", false, false)]
    [InlineData("a@b@example.org", false, false)]
    [InlineData("a@example.c0m", false, false)]
    [InlineData("a @example.org", false, false)]
    public void TrialEmail_OptionalButPlausibleWhenGiven(string email, bool acceptable, bool given)
    {
        Assert.Equal(acceptable, TrialStart.EmailIsAcceptable(email));
        Assert.Equal(given, TrialStart.EmailIsGivenAndAcceptable(email));
    }

    [Fact]
    public void Revalidation_ExpiryClockStepAndWakeAge()
    {
        var now = Start.AddHours(2);
        var day = TimeSpan.FromDays(1);
        // With no last validation, a check is due at once. A validation two hours old is not due
        // on a tick within a day, but it is due on a wake, and a last validation later than now
        // also makes a tick due.
        Assert.True(LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Tick, now, null, null, day));
        Assert.False(LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Tick, now, Start, null, day));
        Assert.True(LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Wake, now, Start, null, day));
        Assert.True(LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Tick, now, now.AddHours(1), null, day));
        Assert.True(LicenseRevalidation.IsDue(LicenseRevalidation.Trigger.Tick, now, Start, Start.AddHours(1), day));
        Assert.False(LicenseRevalidation.ExpiredSinceLastValidation(Start, Start, now));
    }
}
