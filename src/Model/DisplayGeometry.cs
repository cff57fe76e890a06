using System;

namespace StratumWin.Model;

public static class DisplayGeometry
{
    public const double DipsPerInch = 96;

    // GetDpiForMonitor is per-monitor, so dividing the global DPI would be wrong on
    // mixed-scaling setups.
    public static (double L, double T, double W, double H) ToDips(int left, int top, int right, int bottom, uint dpi)
    {
        // A dpi of 0 falls back to scale 1. At 144 dpi, scale is 96/144, so 150 px wide becomes
        // 100 DIPs.
        double scale = DipsPerInch / (dpi == 0 ? DipsPerInch : dpi);
        // Inverted rectangles clamp to zero width or height, never negative.
        return (left * scale, top * scale, Math.Max(0, right - left) * scale, Math.Max(0, bottom - top) * scale);
    }
}
