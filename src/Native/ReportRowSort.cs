using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// Ranks report rows on the native side (StratumBridge), the one shared Text/Value
/// ordering every platform uses.
/// </summary>
internal static class ReportRowSort {
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Sent to the native side as JSON, one entry per row in each list, with BlockStarts marking
    /// where a block of rows begins.
    /// </summary>
    private sealed class Input {
        public List<string?> Texts { get; set; } = [];
        public List<double?> Values { get; set; } = [];
        public List<bool> BlockStarts { get; set; } = [];
        public bool Ascending { get; set; }
        public bool ByMagnitude { get; set; }
    }

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_report_sort_order")]
    private static extern IntPtr SortOrderPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_string_free")]
    private static extern void StringFree(IntPtr ptr);

    /// <summary>
    /// Copies the native UTF-8 string, then always returns the buffer to the bridge's own free
    /// function, even if the copy throws.
    /// </summary>
    private static string? TakeString(IntPtr ptr) {
        if (ptr == IntPtr.Zero) {
            return null;
        }

        try {
            return Marshal.PtrToStringUTF8(ptr);
        }
        finally {
            StringFree(ptr);
        }
    }

    /// <summary>
    /// Named floating literals let NaN and infinity round-trip, since the plain JSON number format
    /// has no way to carry them.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Opts = new() {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };
    /// <summary>
    /// The row order under a sort key: a column's <c>SortKey</c> sorts on that column's texts and
    /// raw values, a row-label sort key on that label column's texts; block starts come from
    /// <see cref="ReportTable.RowStartsBlock"/>. No key, no match or no answer keeps the rows as
    /// they are.
    /// </summary>
    public static List<int> Order(ReportTable rt, string? key, bool ascending) {
        var identity = Enumerable.Range(0, rt.CellTexts.Count).ToList();
        if (key == null) {
            return identity;
        }

        var input = new Input { Ascending = ascending };
        int col = rt.Columns.FindIndex(c => c.SortKey == key);
        int label = col < 0 ? rt.RowLabelSortKeys.IndexOf(key) : -1;
        if (col < 0 && label < 0) {
            return identity;
        }

        input.ByMagnitude = col >= 0 && rt.Columns[col].SortsByMagnitude;
        for (int r = 0; r < rt.CellTexts.Count; r++) {
            if (col >= 0) {
                input.Texts.Add(col < rt.CellTexts[r].Count ? rt.CellTexts[r][col] : null);
                input.Values.Add(r < rt.RawValues.Count && col < rt.RawValues[r].Count ? rt.RawValues[r][col] : null);
            } else {
                input.Texts.Add(r < rt.RowLabels.Count && label < rt.RowLabels[r].Count ? rt.RowLabels[r][label] : null);
                input.Values.Add(null);
            }
            input.BlockStarts.Add(rt.RowStartsBlock(r));
        }

        var json = TakeString(SortOrderPtr(System.Text.Json.JsonSerializer.Serialize(input, Opts)));
        if (string.IsNullOrEmpty(json)) {
            return identity;
        }

        try {
            var order = System.Text.Json.JsonSerializer.Deserialize<List<int>>(json, Opts);
            return order != null && order.Count == identity.Count ? order : identity;
        }
        catch (System.Text.Json.JsonException) {
            return identity;
        }
    }
}
