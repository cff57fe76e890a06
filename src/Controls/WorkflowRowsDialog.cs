/*
 * Describes a workflow rows step as serializable shapes and builds the WPF pieces for its dialog.
 * The native side supplies the opening payload as JSON, which is decoded into these shapes. The
 * helpers make a rule editor that redraws itself in place and localized check boxes that write
 * back through a callback.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using StratumWin;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;
using OrgFilter = StratumWin.Panels.OrganizePanel.OrgFilter;

namespace StratumWin.Controls;

/// <summary>
/// Form state of one rows step; a fresh form starts enabled, with Color, Marker and Seed at 1, Size
/// at 10, and the nullable strings empty rather than null.
/// </summary>
public sealed class WorkflowRowsFormDto
{
    public string Kind { get; set; } = "";
    public OrgFilter Rule { get; set; } = new();
    public string?          Text { get; set; } = "";
    public string?          Into { get; set; } = "";
    public int Color { get; set; } = 1;
    public int  Marker { get; set; } = 1;
    public bool Colors { get; set; }
    public bool Markers { get; set; }
    public string? FilterAction { get; set; } = "";
    public string? Compound { get; set; } = "";
    public bool KeepLast { get; set; }
    public List<string>? KeyColumns { get; set; } = [];
    public bool Count { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Unmark { get; set; }
    public double Size { get; set; } = 10;
    public string? Stratify { get; set; } = "";
    public ulong Seed { get; set; } = 1;
    public bool Marks { get; set; }
}

public sealed class WorkflowRowsOpenDto
{
    public bool Ok { get; set; }

    public WorkflowRowsFormDto? Form { get; set; }

    public string Title { get; set; } = "";
    public List<Choice> Colors { get; set; } = [];
    public List<Choice> Markers { get; set; } = [];
    public List<string> LabelColumns { get; set; } = [];

    /// <summary>
    /// Pairs a slot number with its display title for the color and marker lists.
    /// </summary>
    public sealed class Choice
    {
        public int Slot { get; set; }
        public string Title { get; set; } = "";
    }
}

internal static class WorkflowRowsDialog
{
    /// <summary>What the dialog opens with; null when empty, undecodable or not ok.</summary>
    public static WorkflowRowsOpenDto? RowsOpen(nint setup)
    {
        // Reads the JSON text the native side returns for this setup handle.
        var json = StratumNative.TakeString(StratumNative.WorkflowRowsOpenPtr(setup));
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            var v = JsonSerializer.Deserialize<WorkflowRowsOpenDto>(json, Dataset.JsonOpts);
            // Deserializing to null and a payload with Ok false both yield null, so callers only
            // ever receive an ok payload.
            return v is { Ok: true } ? v : null;
        }
        catch { return null; }
    }

    /// <summary>The rule a rows step keeps its rows by, edited in place as the Organize pane edits
    /// its rules; a change of column or operator draws it again.</summary>
    internal static FrameworkElement RuleEditor(OrgFilter rule, Dataset ds)
    {
        // Only Double-typed columns are offered to the editor as numeric.
        var numeric = Enumerable.Range(0, ds.ColumnCount)
            .Where(c => ds.ColumnTypes[c] == StratumColumnType.Double).Select(c => ds.ColumnNames[c]);
        var host = new ContentControl { Margin = new Thickness(0, 0, 0, 8) };
        FilterRuleEditor? editor = null;
        // The editor is declared before it is built so the redraw callback can capture it; by the
        // time that callback runs, the variable is assigned. Redrawing rebuilds the view for the
        // same rule object, so edits already made to the rule persist.
        editor = new FilterRuleEditor(ds, numeric, () => { }, () => host.Content = editor!.Rule(rule, showEnable: false),
            () => { }, () => false);
        // Initial draw; later draws happen only through the callback above.
        host.Content = editor.Rule(rule, showEnable: false);
        return host;
    }

    /// <summary>Grey explanatory text looked up by locale key.</summary>
    private static TextBlock Note(string key) => new()
    {
        Text = Loc.T(key),
        Foreground = Brushes.Gray,
        FontSize = StratumTheme.CalloutSize,
        TextWrapping = System.Windows.TextWrapping.Wrap,
        MaxWidth = 460,
        Margin = new Thickness(0, 0, 0, 4)
    };

    internal static CheckBox LocCheck(string key, bool on, System.Action<bool> set)
    {
        var c = new CheckBox
        {
            Content = Loc.T(key),
            IsChecked = on,
            Margin = new Thickness(0, 4, 0, 4)
        };
        // Handlers are attached after IsChecked is set, so the starting value never calls set.
        c.Checked += (_, _) => set(true);
        c.Unchecked += (_, _) => set(false);
        return c;
    }
}
