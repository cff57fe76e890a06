using System;

namespace StratumWin.Model;

/// <summary>The chart-settings sliders' step policy (#137).</summary>
public static class SliderSteps
{
    /// <summary>One step and one page for a percentage axis over [<paramref name="min"/>,<paramref name="max"/>]:
    /// the step is a fiftieth of the range rounded to hundredths and floored at 0.01, the page five
    /// steps — which lands those at 0.2 and 1.0 on a 0–10 range — and each held inside the range,
    /// so a narrow custom range cannot be overshot by its own page. <c>(0, 0)</c> on an empty range: a
    /// fixed axis does not move.</summary>
    public static (double Step, double Page) ForPercent(double min, double max)
    {
        // An inverted range clamps to zero and is treated as a fixed axis.
        var range = Math.Max(0, max - min);
        if (range == 0) return (0, 0);
        // Example: range 10 gives 10/50 = 0.2, page 1.0; range 0.3 gives 0.006, rounded to 0.01,
        // floored at 0.01, page 0.05.
        var step = Math.Max(0.01, Math.Round(range / 50.0, 2));
        // Both clamped to the range: on a range of 0.03 the page would be 0.05 and becomes 0.03.
        return (Math.Min(step, range), Math.Min(step * 5, range));
    }
}
