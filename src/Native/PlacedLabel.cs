namespace StratumWin.Native
{
    /// <summary>
    /// A label as the chart drew it.
    /// </summary>
    public sealed record PlacedLabel(
        string Panel,
        string Key,
        double X,
        double Y,
        double W,
        double H,
        double AnchorX,
        double AnchorY,
        bool Manual);
}
