using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

internal sealed partial class MissingValuesEditor
{
    /// <summary>Edits column <paramref name="col"/>'s own missing values, or the file's default once
    /// the scope is switched to the whole file; a live count of the values set aside follows the
    /// draft.</summary>
    public MissingValuesEditor(Dataset ds, int col)
    {
        _ds = ds;
        _col = col;
        _isTextColumn = col >= 0 && col < ds.ColumnCount && ds.ColumnTypes[col] == StratumColumnType.Categorical;
        _isText = _isTextColumn;
        _seededOwnSpec = ds.MissingSpec(col);
        _offersInherit = ds.MissingDefault() != null;
        _seededOffersInherit = _offersInherit;
        _previewSettle = new SettleCoalescer(300);

        string scopeGroup = "missingScope" + GetHashCode();
        string postureGroup = "missingPosture" + GetHashCode();
        _scopeColumns = new RadioButton { Content = Loc.T("This column"), GroupName = scopeGroup, IsChecked = true, Margin = new Thickness(0, 0, 12, 0) };
        _scopeFile = new RadioButton { Content = Loc.T("Every column in the file"), GroupName = scopeGroup };
        _fileNote = DataDialogUi.Readout(Loc.T("The file's rule applies to every column that has none of its own."));
        _inherit = new RadioButton { Content = Loc.T("Use the file's rule"), GroupName = postureGroup, Margin = new Thickness(0, 2, 0, 2) };
        _none = new RadioButton { GroupName = postureGroup, Margin = new Thickness(0, 2, 0, 2) };
        _disc = new RadioButton { Content = Loc.T("Discrete codes"), GroupName = postureGroup, Margin = new Thickness(0, 2, 0, 2) };
        _range = new RadioButton { Content = Loc.T("A range of codes"), GroupName = postureGroup, Margin = new Thickness(0, 2, 0, 2) };
        _codesLabel = new TextBlock { Margin = new Thickness(0, 8, 0, 2) };
        _cap = DataDialogUi.Readout("");
        _cap.Margin = new Thickness(0, 8, 0, 0);

        var scopeRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
        scopeRow.Children.Add(_scopeColumns);
        scopeRow.Children.Add(_scopeFile);
        _discRow.Margin = new Thickness(20, 2, 0, 4);
        _discRow.Children.Add(_d1);
        _discRow.Children.Add(_d2);
        _discRow.Children.Add(_d3);
        _rangeRow.Margin = new Thickness(20, 2, 0, 2);
        _rangeRow.Children.Add(_low);
        _rangeRow.Children.Add(new TextBlock { Text = Loc.T("to"), Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
        _rangeRow.Children.Add(_high);
        _plusRow.Margin = new Thickness(20, 2, 0, 4);
        _plusRow.Children.Add(new TextBlock { Text = Loc.T("plus"), Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center });
        _plusRow.Children.Add(_rangeDiscrete);
        _codesBlock.Children.Add(_codesLabel);
        _codesBlock.Children.Add(_codes);

        Children.Add(scopeRow);
        Children.Add(_fileNote);
        Children.Add(_inherit);
        Children.Add(_none);
        Children.Add(_disc);
        Children.Add(_discRow);
        Children.Add(_range);
        Children.Add(_rangeRow);
        Children.Add(_plusRow);
        Children.Add(_codesBlock);
        Children.Add(_cap);

        Seed();
        _scopeColumns.Checked += (_, _) => ScopeChanged(false);
        _scopeFile.Checked += (_, _) => ScopeChanged(true);
        foreach (var r in new[] { _inherit, _none, _disc, _range }) r.Checked += (_, _) => Refresh();
        foreach (var t in new[] { _d1, _d2, _d3, _low, _high, _rangeDiscrete, _codes }) t.TextChanged += (_, _) => Refresh(settledPreview: true);
        Refresh();
    }

    /// <summary>How many of the values the draft sets aside: over the column, or over the file when
    /// the scope is the file; inheriting counts the file's rule on this column.</summary>
    private void RefreshPreview()
    {
        var rule = DraftRule();
        var (excluded, present) = _isFileScope ? _ds.MissingDefaultPreview(rule)
            : _ds.MissingPreview(_col, rule ?? _ds.MissingDefault());
        _cap.Text = Loc.T("{0} values set aside as missing, {1} kept.", StatsFormat.Integer(excluded), StatsFormat.Integer(present));
    }
}
