using System.Collections.Generic;
using StratumWin.Model;

/// <summary>
/// Per-file panel/scroll memory for the deploy swap. A NEW Panel VM per file means every toggle /
/// offset starts at its default; this record captures the swapped-out view so the swap-in can
/// re-apply it. Pure data, so the round-trip is testable without a window or STA thread.
/// </summary>
namespace StratumWin.Model
{
    public sealed record PanelViewState(
        bool InspectorVisible,
        string InspectorScope,
        IReadOnlyList<(double Vertical, double Horizontal)> ScrollOffsets)
    {
        /// <summary>
        /// The swap-in offsets, or null when this state carries none for the new panel's
        /// scroll-view count.
        /// </summary>
        public IReadOnlyList<(double Vertical, double Horizontal)>? OffsetsFor(int liveScrollViews) =>
            ScrollOffsets.Count > 0 && ScrollOffsets.Count == liveScrollViews ? ScrollOffsets : null;
    }

    /// <summary>
    /// A remembered panel state waiting to be re-applied once the new content has settled.
    ///
    /// ONE SHOT, deliberately: <see cref="Settle"/> hands the offsets out once and then clears
    /// the pending state, so a later content-size change in the same commit does not apply them
    /// again.
    /// </summary>
    public sealed class PendingScrollRestore
    {
        PanelViewState? _state;

        public PendingScrollRestore(PanelViewState? state)
        {
            // An empty offsets list carries no memory and must not arm the restore.
            _state = state is { ScrollOffsets.Count: > 0 } ? state : null;
        }

        public bool IsPending => _state is not null;

        /// <summary>
        /// Returns the offsets to restore once content is no longer pending, or null while it is
        /// pending or when nothing matches the live scroll-view count.
        /// </summary>
        public IReadOnlyList<(double Vertical, double Horizontal)>? Settle(
            bool contentPending, int liveScrollViews)
        {
            // While content is pending the state stays armed, so a later Settle call can still
            // deliver it.
            if (_state is null || contentPending)
                return null;

            var offsets = _state.OffsetsFor(liveScrollViews);
            // Cleared even when the counts do not match, so a mismatched state is dropped rather
            // than retried.
            _state = null;
            return offsets;
        }
    }

    /// <summary>
    /// The column-scoped predictions view's enablement on each side.
    /// </summary>
    public static class PredictionColumnRules
    {
        /// <summary>True iff a response is set, at least one predictor is chosen and the model
        /// has been fitted.</summary>
        public static bool EnsembleAddPredictionsEnabled(
            bool hasResponse, int predictorCount, bool fitted) =>
            hasResponse && predictorCount > 0 && fitted;

        /// <summary>
        /// True iff a response is set, at least one predictor is chosen and a tree exists.
        /// </summary>
        public static bool DecisionTreeAddPredictionsEnabled(
            bool hasResponse, int predictorCount, int nodeCount) =>
            hasResponse && predictorCount > 0 && nodeCount > 0;
    }
}
