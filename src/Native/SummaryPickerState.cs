// The shared checkbox + Copy state machine of the Summary / Grouped column pickers,
// backed ENTIRELY by native session state. Every mutation (toggle, add copy, set
// level, clear) is one stratum_summary_picker_step round trip returning the new
// state; the window updates its local snapshot and re-renders from THAT until the
// next step - dialog-local state doesn't survive the step. Closing is the same
// boundary (Close).

using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>The native state machine behind the Summary / Grouped column pickers.
/// Construct with <see cref="Open"/> from the session's last-used picks; every
/// mutation is one step round trip returning the new state, and the window updates
/// its local snapshot and re-renders from THAT until the next step.</summary>
public sealed class SummaryPickerState
{
    public sealed class Row
    {
        public int Id { get; set; }
        public string Stat { get; set; } = "";
        public double? Level { get; set; }
        public bool IsCopy { get; set; }
    }

    private sealed class Dto
    {
        public List<Row> Rows { get; set; } = new();
        public List<int> Order { get; set; } = new();
    }

    private string _json;
    private Dto _dto;
    private SummaryPickerState(string json)
    {
        _json = json;
        // Unparseable-to-null state falls back to no rows and nothing checked.
        _dto = JsonSerializer.Deserialize<Dto>(json, Dataset.JsonOpts) ?? new Dto();
    }

    /// <summary>The state behind a summary picker invocation - born from the
    /// session's last-used picks (stratum_summary_picker_open).</summary>
    public static SummaryPickerState Open(IEnumerable<SummaryPick> picks) =>
        new(StratumNative.TakeString(StratumNative.SummaryPickerOpenPtr(SummaryPick.ToJson(picks)))
            ?? "{\"rows\":[],\"order\":[]}");

    private void Step(int op, int rowId, double level)
    {
        // The whole current state JSON goes into each step, and the reply replaces it entirely. No
        // state is kept between steps except _json.
        var n = StratumNative.TakeString(StratumNative.SummaryPickerStepPtr(_json, op, rowId, level));
        // An empty reply leaves the previous snapshot in place, so a failed step is silently
        // dropped.
        if (string.IsNullOrEmpty(n))
            return;
        _json = n;
        // _json and _dto must change together; Rows and Order are read from _dto, while Close and
        // the next step send _json.
        _dto = JsonSerializer.Deserialize<Dto>(n, Dataset.JsonOpts) ?? _dto;
    }

    public IReadOnlyList<Row> Rows => _dto.Rows;

    /// <summary>The rows gated by base <paramref name="stat"/>, in stream order.</summary>
    public IReadOnlyList<Row> RowsFor(string stat) =>
        _dto.Rows.Where(r => r.Stat == stat).ToList();
    /// <summary>
    /// Only ids in Order count as checked; Rows also holds unchecked rows.
    /// </summary>
    public int CheckedCount => _dto.Order.Count;
    public string StateJson => _json;
    public bool IsChecked(int id) => _dto.Order.Contains(id);

    /// <summary>Chip number: 1-based position in the checked order, 0 when unchecked.</summary>
    public int Position(int id) => _dto.Order.IndexOf(id) + 1;

    /// <summary>
    /// Op codes 0-3 (toggle, copy, level, clear) are the native step's contract. The level argument
    /// is ignored except for op 2.
    /// </summary>
    public void Toggle(int id) => Step(0, id, 0);
    /// <summary>Add Copy directly after the origin (the step consumes the pending set-level).
    /// The origin's picked level carries to the copy on the engine side (bridge Rule 29).</summary>
    public void AddCopy(int id) => Step(1, id, 0);
    /// <summary>Set a row's level (the param dropdown's selection_changed). After
    /// Copy this sets the PENDING level: the next Add Copy consumes it.</summary>
    public void SetLevel(int id, double level) => Step(2, id, level);
    public void ClearAll() => Step(3, 0, 0);

    /// <summary>Closing the picker is the same native boundary: the action's new
    /// last-used picks (v2 parity - empty when cancelled after opening).</summary>
    public List<SummaryPick> Close() =>
        SummaryPick.FromJson(StratumNative.TakeString(StratumNative.SummaryPickerClosePtr(_json)));
}
