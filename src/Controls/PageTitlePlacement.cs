namespace StratumWin.Controls;

/// <summary>
/// Where the document span's gauge draws the measure PAGE TITLE: holds a per-thread
/// measure-time span published for the next composition.
/// </summary>
public static class PageTitlePlacement
{
    /// <summary>
    /// ThreadStatic gives each UI thread its own span; a null value means no span has been
    /// published.
    /// </summary>
    [ThreadStatic] private static (double Min, double Max)? s_span;

    /// <summary>Publish a (measure-time) span for the NEXT composition on this thread.
    /// A non-finite or inverted pair is ignored.</summary>
    public static void Note(double minX, double maxX)
    {
        // The strict comparison rejects a zero-width span as well, for example (10, 10). The
        // previous span is then kept.
        if (double.IsFinite(minX) && double.IsFinite(maxX) && maxX > minX)
            s_span = (minX, maxX);
    }
}
