namespace StratumWin.Model;

/// When a slider's value reaches the committed preference: a change made
/// outside a drag writes at once; a drag holds its value as a draft, and
/// that draft is committed on release.
public static class SliderCommitPolicy
{
    /// <summary>
    /// A change outside a drag writes immediately; a drag writes nothing until release.
    /// </summary>
    public static bool WritesImmediately(bool dragging) => !dragging;

    public static bool CommitsOnRelease(bool heldDraft) => heldDraft;
}
