using System;
using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Controls;

/// <summary>
/// The decisions behind an information button, kept memory-only and free of windows and clocks so the rules
/// that are easy to get wrong are tested directly: an empty explanation, a reopen that only jitters shut, and
/// the popover's share of the interface scale.
/// </summary>
public static class InfoDisclosure
{
    /// <summary>
    /// How long the open-then-close that one click delivers through Popup.StaysOpen — the deactivate that
    /// closes it, then the click's toggle — is treated as one dismissal rather than a request.
    /// </summary>
    public const int ReopenGuardMilliseconds = 250;

    /// <summary>The explanations worth showing, in the order given, with collapsed and blank texts left out.</summary>
    public static IReadOnlyList<string> Paragraphs(IEnumerable<string> texts)
    {
        // Whitespace-only texts are dropped and the rest are trimmed; the order of the input is
        // kept.
        return texts.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => t.Trim()).ToList();
    }

    /// <summary>Whether there is anything to open: a button with no text never appears.</summary>
    public static bool HasText(IEnumerable<string> texts) => Paragraphs(texts).Count > 0;

    /// <summary>The popover's design width at the given Stratum interface scale, in whole pixels.</summary>
    public static double PopoverWidth(double baseWidth, double scale)
        // The interface scale is a multiplier, so zero, negative or NaN is a degenerate environment and the
        // popover stays at its design size.
        => Math.Round(baseWidth * (scale > 0 ? scale : 1));

    /// <summary>
    /// The text a screen reader announces for the button: the title, then the paragraphs.
    /// </summary>
    public static string AccessibleText(string? title, IEnumerable<string> texts)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(title))
            parts.Add(title!.Trim());
        parts.AddRange(Paragraphs(texts));
        return string.Join("\n\n", parts);
    }

    /// <summary>
    /// Whether a click should open or close: the click that lands while the last dismissal is still inside
    /// the guard is that dismissal's click-through, and the toggle is Checked=false then.
    /// </summary>
    public static bool ShouldOpen(int nowTicks, int? lastClosedTicks)
    {
        // With no earlier dismissal, every click opens.
        if (lastClosedTicks is not { } closed)
            return true;

        // The tick count wraps, so the difference is taken unchecked; a negative elapsed is read
        // as a clock jump and opens rather than blocking. For example, closed at 1000 and clicked
        // at 1200 gives 200, inside the 250 ms guard, so the popover does not open.
        long elapsed = unchecked(nowTicks - closed);
        return elapsed < 0 || elapsed >= ReopenGuardMilliseconds;
    }
}
