using System.Collections.Generic;

namespace StratumWin.Controls;

/// <summary>
/// Every export path gets the same list shape, whether the report has several sections or one
/// table.
/// </summary>
public static class ReportExportSections {
    /// <summary>
    /// The sections a stacked report exports: the given sections when there
    /// are any, else the single table under an empty heading, else null.</summary>
    public static List<(string Heading, Native.ReportTable Table)>? ForStackedReport(
        IReadOnlyList<(string Heading, Native.ReportTable Table)>? sections,
        Native.ReportTable? single) =>
        sections is { Count: > 0 }
            ? [.. sections]
            : single is not null ? [("", single)] : null;

    /// <summary>
    /// The sections a sectioned report exports: the given sections when there are any, else
    /// the single table under its own section label, else null.</summary>
    public static List<(string Heading, Native.ReportTable Table)>? ForSectionedReport(
        IReadOnlyList<(string Heading, Native.ReportTable Table)>? sections,
        Native.ReportTable? single) =>
        sections is { Count: > 0 }
            ? [.. sections]
            : single is not null ? [(single.SectionLabel, single)] : null;
}
