namespace StratumWin.Native;

public static class ReportStyleBridge {
    public static bool IsApa(string? style) => style == "APA";

    /// <summary>Restyles the table through the native APA style extern. Returns the table unchanged
    /// when the bridge yields nothing usable, otherwise the restyled copy marked as styled.</summary>
    public static ReportTable Styled(ReportTable table) {
        // Materialize runs before serializing so the native styler receives the table's full
        // contents.
        table.Materialize();
        string json = System.Text.Json.JsonSerializer.Serialize(table, Dataset.JsonOpts);
        string? restyled = StratumNative.TakeString(StratumNative.ReportApaStylePtr(json));
        // A null pointer or an empty reply from the native styler leaves the caller's table in
        // place rather than failing.
        if (string.IsNullOrEmpty(restyled)) return table;
        ReportTable? result = System.Text.Json.JsonSerializer.Deserialize<ReportTable>(restyled, Dataset.JsonOpts);
        if (result is null) return table;
        // Only a copy that came back from the native styler is marked, so the input table never
        // carries the flag.
        result.ApaStyled = true;
        return result;
    }

    /// <summary>
    /// Applies APA styling only when the page style is "APA"; any other style returns the table as is.
    /// </summary>
    public static ReportTable ForPage(ReportTable table, string? style) {
        if (!IsApa(style)) {
            return table;
        }
        return Styled(table);
    }
}
