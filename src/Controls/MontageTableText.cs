using System.Collections.Generic;
using System.Runtime.InteropServices;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>The text measurer the engine sizes montage table panes with: WPF text in the
/// report's families, registered once at start.</summary>
internal static class MontageTableText
{
    private static readonly object Gate = new();
    private static readonly Dictionary<double, TextWidthCache> Caches = new();

    /// <summary>Hands the measurer, the line advance and the p-value bar allowance per point
    /// to the engine.</summary>
    public static void Register() =>
        MontageApi.RegisterTableMeasurer(Measure, ReportExportGeometry.LineHeight(1f),
            ReportTableSkiaRenderer.PValueBarAllowance(1f));

    /// <summary>The text's box at the given size: its width, and one line's height.</summary>
    private static void Measure(nint textUtf8, double size, int weight, int mono,
        out double x, out double y, out double w, out double h)
    {
        string text = Marshal.PtrToStringUTF8(textUtf8) ?? "";
        string family = mono != 0 ? StratumTheme.MonoFontFamily : StratumTheme.FontFamily;
        bool bold = weight >= 600;
        lock (Gate)
        {
            if (!Caches.TryGetValue(size, out var cache))
                Caches[size] = cache = new TextWidthCache(size);
            x = 0;
            y = 0;
            w = cache.Width(text, family, bold);
            h = cache.LineHeight(family, bold);
        }
    }
}
