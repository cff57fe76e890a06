namespace StratumWin.Native;

/// <summary>One statistic offered in a statistics picker.</summary>
public interface IStatChoice
{
    /// <summary>
    /// Code identifies the statistic; the Needs flags ask for extra inputs.
    /// </summary>
    int Code { get; }
    string Label { get; }
    string Group { get; }
    int Column { get; }
    int GridOrder { get; }
    bool NeedsPercentile { get; }
    bool NeedsConfidence { get; }
}
