using System;
using System.Linq;

namespace StratumWin.Model;

/// <summary>
/// Trial start (#114): how a trial begins, entirely inside the app, against the live API.
/// Framework-free so the rules—default start, email validation, the start receipt's detail,
/// downgrade-on-lapse, and the ending banner—are tested headless.
/// </summary>
public static class TrialStart
{
    /// <summary>The default trial length, in days.</summary>
    public const int DefaultTrialDays = 10;

    /// <summary>Length of the provisional offline trial (DECISIONS §36), in hours.</summary>
    public const double ProvisionalHours = 24;

    /// <summary>The provisional trial's "ending soon" warning threshold, in hours.</summary>
    public const double ProvisionalWarningHours = 3;

    /// <summary>The ending banner's window: shown once the trial has two days or fewer left.</summary>
    public const int EndingBannerDays = 2;

    /// <summary>The start screen presents when no licence is held and no provisional trial is running.</summary>
    public static bool PresentsStartScreen(bool hasLicenceKey, bool provisionalTrialRunning)
        => !hasLicenceKey && !provisionalTrialRunning;

    /// <summary>Start is available once the person has agreed to the terms, nothing is in progress, and a plausible email is given.</summary>
    public static bool CanStartTrial(bool agreed, string email, bool working)
        => agreed && !working && EmailIsGivenAndAcceptable(email);

    /// <summary>The email as it goes to the worker: trimmed; empty and whitespace-only both mean none given.</summary>
    public static string? OptionalEmail(string? raw)
    {
        // Empty and whitespace-only both become null, so callers test only for null.
        var t = (raw ?? "").Trim();
        return t.Length == 0 ? null : t;
    }

    /// <summary>A plausible email: no whitespace, one @, a local part with no empty dot-separated piece, a domain dotted into at least two non-empty pieces, and a letters-only TLD of two or more characters. Empty counts as plausible—the email is optional.</summary>
    public static bool EmailIsAcceptable(string? raw)
    {
        var e = OptionalEmail(raw);
        // Empty is accepted here; EmailIsGivenAndAcceptable is what requires an address.
        if (e is null) return true;
        if (e.Any(char.IsWhiteSpace)) return false;
        var at = e.Split('@');
        if (at.Length != 2) return false;
        var local = at[0].Split('.');
        var domain = at[1].Split('.');
        if (local.Any(p => p.Length == 0) || domain.Length < 2 || domain.Any(p => p.Length == 0)) return false;
        var tld = domain[^1];
        // char.IsLetter accepts any Unicode letter, so non-Latin TLDs pass while "x.c0m" fails.
        return tld.Length >= 2 && tld.All(char.IsLetter);
    }

    /// <summary>Given and plausible. An empty email is not given; a malformed one is not plausible.</summary>
    public static bool EmailIsGivenAndAcceptable(string? raw)
    {
        var e = OptionalEmail(raw);
        return e is not null && EmailIsAcceptable(e);
    }

    /// <summary>The trial-start receipt's detail: whether an email came along, and the path that started it (#131).</summary>
    public static string StartedDetail(bool emailGiven, bool provisional)
        => $"email={(emailGiven ? "given" : "none")};mode={(provisional ? "provisional" : "online")}";

    /// <summary>The provisional window at a moment: the time counted is the larger of the wall-clock time since the start and the used budget, never negative; lapsed once it reaches the window, ending soon inside its last hours (DECISIONS §36/§42).</summary>
    public static Provisional ProvisionalAt(DateTime startedAt, DateTime now, TimeSpan used)
    {
        var window = TimeSpan.FromHours(ProvisionalHours);
        var elapsed = now - startedAt;
        // Taking the larger of wall-clock time and used budget means setting the clock back cannot
        // extend the trial.
        if (used > elapsed) elapsed = used;
        // A start recorded in the future with no budget used counts as zero elapsed, not negative.
        if (elapsed < TimeSpan.Zero) elapsed = TimeSpan.Zero;
        // Lapse is inclusive: exactly 24 hours counted is lapsed, with zero remaining.
        if (elapsed >= window) return new(ProvisionalKind.Lapsed, TimeSpan.Zero);
        var remaining = window - elapsed;
        // Example: 21.5 hours counted leaves 2.5, at or under 3, so EndingSoon; exactly 3 left is
        // also EndingSoon.
        return new(remaining <= TimeSpan.FromHours(ProvisionalWarningHours)
            ? ProvisionalKind.EndingSoon : ProvisionalKind.Running, remaining);
    }

    /// <summary>Whether a kept provisional trial had already lapsed when the session began (DECISIONS §42). Only the budget HELD when the session began argues it lapsed before then; with none held, it did not.</summary>
    public static bool LapsedBeforeSession(DateTime startedAt, DateTime sessionStart, TimeSpan? usedAtSessionStart)
        => usedAtSessionStart is { } used && ProvisionalAt(startedAt, sessionStart, used).Kind == ProvisionalKind.Lapsed;

    /// <summary>The provisional trial's state at a moment, and the time it has left.</summary>
    public readonly record struct Provisional(ProvisionalKind Kind, TimeSpan Remaining);
    /// <summary>
    /// The order runs from fresh to lapsed.
    /// </summary>
    public enum ProvisionalKind { Running, EndingSoon, Lapsed }

    /// <summary>The ending banner appears once the trial has this many days or fewer left.</summary>
    public static bool ShowsEndingBanner(int daysLeft) => daysLeft <= EndingBannerDays;

    /// <summary>On lapse, a trial entitlement drops to free Explore; a real Licence does not.</summary>
    public static bool ExpiredLicenceFallsBackToExplore(bool isTrial) => isTrial;
}
