/*
 * Clamps to 0..MaxSeconds, mapping NaN and negatives to 0 and truncating fractions (2.9 → 2).
 */
namespace StratumWin.Model;

public static class DwellSeconds
{
    public const int MaxSeconds = 31_536_000;

    public static int Clamped(double seconds)
    {
        if (double.IsNaN(seconds)) return 0;
        if (seconds <= 0) return 0;
        if (seconds >= MaxSeconds) return MaxSeconds;
        return (int)seconds;
    }
}
