/*
 * Pure helpers that edit fixed-width column break positions. Each returns a new list that is
 * normalized: positive, distinct and ascending. Adding clamps a new break into 1..lineWidth-1, and
 * Moving keeps a break strictly between its neighbours. Parse and Format convert between the list
 * and text such as "3, 8, 12".
 */
namespace StratumWin.Model;

public static class ImportFixedWidthRules
{
    /// <summary>
    /// Null gives an empty list, and zero, negative and duplicate values are dropped, so {8, 3, 0,
    /// 8} becomes [3, 8].
    /// </summary>
    public static List<int> Normalized(IEnumerable<int>? breaks) =>
        (breaks ?? [])
            .Where(static b => b > 0)
            .Distinct()
            .OrderBy(static b => b)
            .ToList();

    public static int MaximumBreak(int lineWidth) => Math.Max(1, lineWidth - 1);

    public static int? HitTest(IEnumerable<int>? breaks, double position, double tolerance = 0.5)
    {
        var normalized = Normalized(breaks);
        if (normalized.Count == 0) return null;
        // The list is ascending and OrderBy is stable, so ties go to the lower break. With [3, 8],
        // position 3.4 returns 3, and position 5.5 picks 3 but returns null because 2.5 is beyond
        // the tolerance.
        var nearest = normalized.OrderBy(b => Math.Abs(b - position)).First();
        return Math.Abs(nearest - position) <= tolerance ? nearest : null;
    }

    public static int PositionFor(double position) =>
        Math.Max(1, (int)Math.Round(position, MidpointRounding.AwayFromZero));

    public static List<int> Adding(int position, IEnumerable<int>? breaks, int lineWidth)
    {
        var normalized = Normalized(breaks);
        // With lineWidth 10, a request for 15 lands at 9. Normalizing again removes the duplicate
        // if 9 already existed.
        var clamped = Math.Min(Math.Max(1, position), MaximumBreak(lineWidth));
        normalized.Add(clamped);
        return Normalized(normalized);
    }

    public static List<int> Removing(int target, IEnumerable<int>? breaks) =>
        Normalized(breaks).Where(b => b != target).ToList();

    public static int? ClampedPosition(
        int target,
        int position,
        IEnumerable<int>? breaks,
        int lineWidth)
    {
        var normalized = Normalized(breaks);
        var index = normalized.IndexOf(target);
        if (index < 0) return null;
        // In [3, 8, 12], moving 8 is limited to 4..11. If the neighbours leave no room, the result
        // is null.
        var lower = index > 0 ? normalized[index - 1] + 1 : 1;
        var upper = index < normalized.Count - 1
            ? normalized[index + 1] - 1
            : MaximumBreak(lineWidth);
        if (lower > upper) return null;
        return Math.Min(Math.Max(lower, position), upper);
    }

    public static List<int> Moving(
        int target,
        int position,
        IEnumerable<int>? breaks,
        int lineWidth)
    {
        var normalized = Normalized(breaks);
        var index = normalized.IndexOf(target);
        var clamped = ClampedPosition(target, position, normalized, lineWidth);
        // If the target is unknown or there is no room, the normalized list is returned unchanged.
        if (index < 0 || clamped is null) return normalized;
        normalized[index] = clamped.Value;
        return Normalized(normalized);
    }

    public static List<int> Nudging(
        int target,
        int delta,
        IEnumerable<int>? breaks,
        int lineWidth) =>
        Moving(target, target + delta, breaks, lineWidth);

    public static List<int> Parse(string? text, int lineWidth)
    {
        var tokens = (text ?? "").Split(
            [',', ' ', ';', '\t'],
            StringSplitOptions.RemoveEmptyEntries);
        var parsed = new List<int>();
        foreach (var token in tokens)
        {
            if (int.TryParse(token.Trim(), out var value))
                parsed.Add(value);
        }
        var maximum = MaximumBreak(lineWidth);
        // Tokens that are not integers are skipped, and breaks beyond lineWidth-1 are dropped
        // rather than clamped.
        return Normalized(parsed).Where(b => b <= maximum).ToList();
    }

    public static string Format(IEnumerable<int>? breaks) =>
        string.Join(", ", Normalized(breaks));
}
