namespace StratumWin.Model;

/// Decides the analysis pane's first focus on a dataset import from what the engine
/// detected at load.
///
/// Once per loaded dataset: an already-seeded dataset keeps its current value, and an
/// empty detection leaves the current value unseeded.
///
/// Pure so the rule's boundaries are tested without the window, the engine, or XAML.
public static class ImportAnalysisSeeding
{
    /// `Seeded` is whether the dataset is now seeded; `Value` is the pane's value;
    /// `Changed` is whether the seed moved it. An empty detection means "no compelling value".
    public readonly record struct Outcome(bool Seeded, string Value, bool Changed);

    /// <summary>
    /// The order of the checks sets the rule. An already-seeded dataset is never reseeded, even
    /// when a new detection arrives. Only after that does an empty detection leave it unseeded.
    /// </summary>
    public static Outcome Seed(bool alreadySeeded, string current, string detected)
    {
        if (alreadySeeded) return new Outcome(true, current, false);
        if (string.IsNullOrEmpty(detected)) return new Outcome(false, current, false);
        // Changed is false when the detection equals the current value, even though the dataset
        // becomes seeded. For example, "price" over "price" gives (true, "price", false).
        return new Outcome(true, detected, detected != current);
    }
}
