namespace StratumWin.Native;

/// <summary>Why an import needs the user's review.</summary>
internal enum ImportReviewReason
{
    /// <summary>
    /// Explicit values that keep the ints stable across the native boundary.
    /// </summary>
    UndecodableBytes = 0,
    OneColumnDespiteDelimiters = 1,
    NoDataRows = 2,
}

/// <summary>Which import path a file takes.</summary>
internal enum ImportRouteKind
{
    /// <summary>
    /// Explicit route codes; Unreadable is 4.
    /// </summary>
    Document = 0,
    Labelled = 1,
    Workbook = 2,
    Text = 3,
    Unreadable = 4,
}
