using System.Collections.Generic;

namespace StratumWin.Controls;

/// <summary>
/// Decides which hidden-column set and order a report is shown with.
/// </summary>
public static class ReportPresentation
{
    /// <summary>
    /// The hidden columns and column order a report is presented with. A report with no engine object behind it
    /// carries the page's own editable state; otherwise the engine's saved state is used.
    /// </summary>
    public static (IReadOnlySet<string> Hidden, IReadOnlyList<string> Order) Resolve(
        bool hasEngineId, IReadOnlySet<string>? engineHidden, IReadOnlyList<string>? engineOrder,
        IReportPresentationSource? live)
    {
        if (!hasEngineId)
        {
            // With no live source the report gets the shared empty set and order.
            return (live?.LiveHiddenColumns ?? NoneHidden, live?.LiveColumnOrder ?? NoOrder);
        }

        // An engine with nothing saved yet answers null: that reads as nothing hidden and no ordering.
        return (engineHidden ?? NoneHidden, engineOrder ?? NoOrder);
    }

    // Shared empty instances: only ever read, never written.
    private static readonly HashSet<string> NoneHidden = new();
    /// <summary>
    /// Callers get the same empty instances, which is only sound as long as nothing writes to them.
    /// </summary>
    private static readonly List<string> NoOrder = new();
}
