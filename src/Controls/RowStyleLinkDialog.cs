/*
 * Links row style to a column. Run asks RowStyleApi for a prompt for the dataset and markers flag,
 * narrowed to one column when given. If that prompt is null, it returns false without showing a
 * dialog. Commit passes the column, scale name and low/high colours to ApplyRowStyleLink and
 * closes with true, which Run returns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

// Link row style to a column: pick the column and a colour scale (or custom low/high
// colours); on commit the link is applied to the dataset.
public sealed partial class RowStyleLinkDialog : Window
{
    private readonly Dataset _ds;
    private readonly RowStyleLinkPrompt _prompt;
    private readonly ComboBox _column, _scale;
    private readonly TextBlock _note;
    private readonly List<UIElement> _gradientRows, _customRows;
    private Color _low, _high;

    private static TextBlock Caption(string text) => new() { Text = text, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };

    // The chosen column's name (null when no column is chosen).
    public string? SelectedColumn =>
        (_column.SelectedItem as ComboBoxItem)?.Tag as string;

    /// <summary>
    /// Matches on each item's Tag string; when no item matches, the first entry is selected
    /// instead.
    /// </summary>
    public void Select(string? column)
    {
        foreach (var o in _column.Items)
        {
            if (o is ComboBoxItem item && item.Tag as string == column)
            {
                _column.SelectedItem = item;
                return;
            }
        }
        _column.SelectedIndex = 0;
    }

    /// <summary>
    /// Falls back to "viridis" when nothing is selected or the Tag is not a string.
    /// </summary>
    public string SelectedScale =>
        (_scale.SelectedItem as ComboBoxItem)?.Tag as string ?? "viridis";

    private void Commit()
    {
        // SelectedColumn is asserted non-null; _low and _high are passed whichever scale is
        // selected.
        RowStyleApi.ApplyRowStyleLink(_ds, _prompt.Markers, SelectedColumn!, SelectedScale, StyleColor.FromColor(_low), StyleColor.FromColor(_high));
        DialogResult = true;
    }

    public static bool Run(Dataset ds, bool markers, Window owner, string? column = null)
    {
        var prompt = column == null
            ? RowStyleApi.RowStyleLinkPrompt(ds, markers)
            : RowStyleApi.RowStyleLinkPrompt(ds, markers, column);
        if (prompt is null)
        {
            return false;
        }

        var dlg = new RowStyleLinkDialog(ds, prompt) { Owner = owner };
        return dlg.ShowDialog() ?? false;
    }
}
