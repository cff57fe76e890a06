using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

public sealed partial class DatasheetView
{
    /// <summary>The data menu's command tags that open a dialog here (the engine's menu table names
    /// the commands; the freeze toggle is the entry with an On title, the filtered-rows toggle the
    /// checkable row entry).</summary>
    private static class Tags
    {
        public const string AddColumn = "addColumn";
        public const string AddColumnIdentifier = "addColumnIdentifier";
        public const string SetParameterLabeling = "setParameterLabeling";
        public const string DefineColumn = "defineColumn";
        public const string DeleteColumns = "deleteColumns";
        public const string RescaleData = "rescaleData";
        public const string FindReplace = "findReplace";
        public const string ReorderColumns = "reorderColumns";
        public const string AggregateData = "aggregateData";
        public const string MergeData = "mergeData";
        public const string SplitColumns = "splitColumns";
        public const string StackColumns = "stackColumns";
        public const string FilterRows = "filterRows";
        public const string EditLabel = "editLabel";
        public const string CustomColorSuffix = "Custom";
        public const string LinkSuffix = "Link";
    }

    /// <summary>Runs a data-menu column command on the cursor's column (the Navigator's first selected
    /// column while it shows) and the selected columns.</summary>
    public void RunColumnsCommand(string tag) =>
        RunColumnsCommand(tag, _navigatorShown ? _navigator.SelectedColumns().FirstOrDefault(-1) : CursorColumn, SelectedColumns());

    /// <summary>Runs a data-menu column command on <paramref name="columns"/> (an Ask card's), the
    /// first taking the cursor's place.</summary>
    public void RunColumnsCommand(string tag, IReadOnlyList<int> columns) => RunColumnsCommand(tag, columns[0], columns);

    /// <summary>The columns the selected cells are in (or the Navigator's selection while it shows),
    /// else the cursor's column.</summary>
    private IReadOnlyList<int> SelectedColumns()
    {
        if (_navigatorShown) return _navigator.SelectedColumns();
        var cols = _grid.SelectedCells.Select(c => c.Column != null && _columnOf.TryGetValue(c.Column, out var i) ? i : -1)
            .Where(i => i >= 0).Distinct().OrderBy(i => i).ToList();
        if (cols.Count == 0 && CursorColumn >= 0) cols.Add(CursorColumn);
        return cols;
    }

    private static DataMenuEntry? Entry(string tag)
    {
        static DataMenuEntry? Find(IEnumerable<List<DataMenuEntry>> sections, string tag)
        {
            foreach (var e in sections.SelectMany(s => s))
            {
                if (e.Tag == tag) return e;
                if (e.Submenu is { } sub && Find(sub, tag) is { } found) return found;
            }
            return null;
        }
        return Find(EngineConstants.DataMenu, tag);
    }

    /// <summary>Runs column command <paramref name="tag"/> on column <paramref name="col"/> and the
    /// columns <paramref name="targets"/>: the freeze toggle, a column's row styles, or the dialog
    /// the command opens. A change is shown and reported.</summary>
    private void RunColumnsCommand(string tag, int col, IReadOnlyList<int> targets)
    {
        if (_ds == null) return;
        var ds = _ds;
        // Run from the menu bar while another card is in front, the card is in no window.
        var owner = Window.GetWindow(this) ?? MainWindow.WindowHolding(ds);
        if (Entry(tag) is { OnTitle: not null })
        {
            _frozen = !_frozen;
            BuildColumns();
            return;
        }
        bool hasColumn = col >= 0 && col < ds.ColumnCount;
        if (DataGridContextMenu.IsColumnSectionItem(tag))
        {
            if (hasColumn && ds.ChooseColumnRowStyle(tag.Contains("Marker", StringComparison.OrdinalIgnoreCase), ds.ColumnNames[col]))
            {
                RefreshRowStyles();
                RowStylesChanged?.Invoke();
            }
            return;
        }
        var seed = EngineConstants.DataRoutineSeed(tag, targets, col);
        switch (tag)
        {
            case Tags.AddColumn:
                ShowThenReload(new AddColumnDialog(ds, null, null, ReportFollowUp));
                break;
            case Tags.AddColumnIdentifier:
                ShowThenReload(new AddColumnIdentifierDialog(ds));
                break;
            case Tags.SetParameterLabeling:
                ShowThenReload(new SetParameterLabelingDialog(ds));
                break;
            case DataGridContextMenu.RenameTag when hasColumn:
                var header = _columnOf.FirstOrDefault(kv => kv.Value == col).Key?.Header as UIElement;
                ColumnRenamePopup.Show(ds, col, header ?? this, AfterColumnsChanged);
                break;
            case DataGridContextMenu.EditFormulaTag when hasColumn && ds.ColumnTypeInfo(col).IsFormula:
                ShowThenReload(new FormulaEditDialog(ds, col));
                break;
            case Tags.DefineColumn when hasColumn:
                ShowThenReload(new ColumnDefinitionDialog(ds, col, targets.Count > 0 ? targets : [col], "level"));
                break;
            case Tags.DeleteColumns:
                ShowThenReload(new DeleteColumnsDialog(ds, seed));
                break;
            case Tags.RescaleData:
                ShowThenReload(new RescaleDataDialog(ds, seed));
                break;
            case Tags.FindReplace:
                var find = new FindReplaceDialog(ds, col) { Owner = owner };
                find.DataEdited += () => { Refresh(); DataChanged?.Invoke(); };
                find.ShowDialog();
                break;
            case Tags.ReorderColumns:
                ShowThenReload(new ReorderColumnsDialog(ds));
                break;
            case Tags.AggregateData:
                ShowThenReload(new AggregateDataDialog(ds, seed));
                break;
            case Tags.MergeData:
                new MergeDataDialog(ds) { Owner = owner }.ShowDialog();
                break;
            case Tags.SplitColumns:
                ShowThenReload(new SplitColumnsDialog(ds, seed));
                break;
            case Tags.StackColumns:
                new StackColumnsDialog(ds, seed, null, ReportFollowUp) { Owner = owner }.ShowDialog();
                break;
            case Tags.FilterRows:
                FilterRequested?.Invoke();
                break;
        }
    }

    private void ReportFollowUp(AskFollowUpMade made) => FollowUpReported?.Invoke(made);

    /// <summary>Shows the dialog over the card's window; when it reports a change the columns and
    /// rows are read again and the change is reported.</summary>
    private void ShowThenReload(Window dialog)
    {
        dialog.Owner = Window.GetWindow(this) ?? MainWindow.WindowHolding(_ds);
        if (dialog.ShowDialog() == true) AfterColumnsChanged();
    }

    private void AfterColumnsChanged()
    {
        if (_ds == null) return;
        Reread(true);
        DataChanged?.Invoke();
    }

    /// <summary>The Navigator changed columns (and refreshed the dataset's column list itself).</summary>
    private void OnNavigatorColumnsChanged()
    {
        if (_ds == null) return;
        Reread(true);
        DataChanged?.Invoke();
    }

    /// <summary>
    /// Runs a row command of the Data menu or the context menu. The filtered-rows toggle is this
    /// card's own; editing a label, a custom colour and a link to a column open their dialogs; every
    /// other command goes to the dataset with the cursor row, <paramref name="clickedRow"/> and the
    /// cursor's column. With <paramref name="columnsScope"/> (another card is in front) there is no
    /// cursor.
    /// </summary>
    public void RunRowsCommand(string tag, long clickedRow, bool columnsScope = false)
    {
        if (_ds == null) return;
        var ds = _ds;
        // Run from the menu bar while another card is in front, the card is in no window.
        Window? owner = Window.GetWindow(this) ?? MainWindow.WindowHolding(ds);
        if (Entry(tag) is { Toggle: true })
        {
            _showFilteredRows = !_showFilteredRows;
            _grid.RowStyle = RowStyle();
            return;
        }
        long cursor = columnsScope ? -1 : CursorAbsoluteRow;
        string match = columnsScope ? "" : CursorColumnNameOrNull ?? "";
        if (tag == Tags.EditLabel)
        {
            var prompt = ds.DatasheetLabelEditPrompt(cursor, clickedRow);
            if (prompt.Rows.Count == 0 || owner == null) return;
            if (LabelEditDialog.Run(ds, prompt, "", owner, out bool columnAdded))
            {
                if (columnAdded) AfterColumnsChanged();
                else { Refresh(); DataChanged?.Invoke(); }
            }
            return;
        }
        if (DataGridContextMenu.IsStyleItem(tag) && tag.EndsWith(Tags.CustomColorSuffix, StringComparison.Ordinal))
        {
            var dialog = new CustomRowColorDialog(CustomColorStart(ds, cursor, clickedRow)) { Owner = owner };
            if (dialog.ShowDialog() != true) return;
            var c = StyleColor.FromColor(dialog.Chosen);
            RowStyleNative.DatasheetSetCustomColor(ds.Handle, cursor, clickedRow, c.R, c.G, c.B);
            RefreshRowStyles();
            RowStylesChanged?.Invoke();
            return;
        }
        if (DataGridContextMenu.IsStyleItem(tag) && tag.EndsWith(Tags.LinkSuffix, StringComparison.Ordinal))
        {
            if (owner != null && RowStyleLinkDialog.Run(ds, tag.StartsWith("rowMarker", StringComparison.Ordinal), owner))
            {
                RefreshRowStyles();
                RowStylesChanged?.Invoke();
            }
            return;
        }

        long data = ds.DataSeq, columns = ds.ColumnsHashKey, styles = ds.RowStylesKey();
        var selection = ds.SelectedRows;
        if (ds.DatasheetRowsCommand(tag, cursor, clickedRow, !_showFilteredRows, match) < 0) return;
        bool sorted = tag.StartsWith("sort", StringComparison.Ordinal);
        bool dataChanged = ds.DataSeq != data || ds.ColumnsHashKey != columns;
        bool stylesChanged = ds.RowStylesKey() != styles;
        bool selectionChanged = !ds.SelectedRows.SequenceEqual(selection);
        Refresh();
        if (sorted) ResetRows();
        if (stylesChanged) RowStylesChanged?.Invoke();
        if (selectionChanged) RowSelectionChanged?.Invoke();
        if (sorted) SortChangedByCommand?.Invoke();
        if (dataChanged) DataChanged?.Invoke();
        // A command that moved neither data, styles, order nor the selection changed the marks.
        else if (!stylesChanged && !sorted && !selectionChanged) RowMarksChanged?.Invoke();
    }

    /// <summary>The colour the custom-colour dialog opens on: the engine's start colour for the rows
    /// (its "color", RGBA in 0–1), else white.</summary>
    private static Color CustomColorStart(Dataset ds, long cursor, long clickedRow)
    {
        var json = StratumNative.TakeString(RowStyleNative.DatasheetCustomStartJson(ds.Handle, cursor, clickedRow));
        try
        {
            if (!string.IsNullOrEmpty(json) && JsonNode.Parse(json)?["color"] is JsonArray rgba
                && StyleColor.From([.. rgba.Select(v => v?.GetValue<double>() ?? 0)]) is { } c)
                return c.ToColor();
        }
        catch (System.Text.Json.JsonException) { }
        catch (InvalidOperationException) { }
        return Colors.White;
    }
}
