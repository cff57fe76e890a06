using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin.Controls;

// Edits what a column, or the whole file, declares as missing: specific codes, a range of codes
// with an optional single code beside it, or text codes.
internal sealed partial class MissingValuesEditor : StackPanel
{
    private readonly Dataset _ds;
    private readonly int _col;
    // A text column can't declare range or discrete codes, only text codes. `isText` follows the
    // scope: a file-scope rule is not bound to the column's type.
    private bool _isText;
    private readonly bool _isTextColumn;
    private bool _isFileScope;
    // Whether the inherit choice is offered: only where the file has a default to inherit from.
    private bool _offersInherit;
    private readonly Dataset.MissingSpecDto? _seededOwnSpec;
    private readonly bool _seededOffersInherit;

    // The scope choice: this column's own treatment, or one treatment for every column in the file.
    private readonly RadioButton _scopeColumns, _scopeFile;
    private readonly TextBlock _fileNote;
    // The codes block lives apart from the other fields so its caption and height can follow the
    // scope switch.
    private readonly TextBlock _codesLabel;

    private readonly RadioButton _inherit, _none, _disc, _range;
    // Three discrete-code boxes and a range's "single" box take the same kind of value.
    private static TextBox Field() => new() { Width = 90, Margin = new Thickness(0, 0, 6, 0) };
    private readonly TextBox _d1 = Field(), _d2 = Field(), _d3 = Field();
    private readonly TextBox _low = Field(), _high = Field(), _rangeDiscrete = Field();
    private readonly TextBox _codes = new() { AcceptsReturn = true, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly StackPanel _discRow = new() { Orientation = Orientation.Horizontal };
    private readonly StackPanel _rangeRow = new() { Orientation = Orientation.Horizontal };
    private readonly StackPanel _plusRow = new() { Orientation = Orientation.Horizontal };
    private readonly TextBlock _cap;
    private readonly StackPanel _codesBlock = new();
    private readonly SettleCoalescer _previewSettle;

    // Switching the scope re-roles the controls. Switching into the file scope refills the fields
    // with the file default when the column was inheriting, otherwise with what the fields held.
    private void ScopeChanged(bool toFile)
    {
        // Re-selecting the current scope is a no-op, so the fields are not reseeded and an unsaved
        // edit is not lost.
        if (toFile == _isFileScope) return;
        bool inheritNow = _inherit.IsChecked == true;
        // The outgoing draft is read before the scope flags change, because Draft reads those
        // flags and would otherwise read the fields under the new role.
        var outgoing = Draft();
        _isFileScope = toFile;
        // A file-scope rule is not bound to the column's type, so only a column-scope editor on a
        // text column is in text form.
        _isText = _isTextColumn && !toFile;
        // Inheriting makes sense only for a column, and only while the file has a default to
        // inherit from.
        _offersInherit = !toFile && _ds.MissingDefault() != null;
        if (toFile) SeedFields(inheritNow ? _ds.MissingDefault() : outgoing);
        Refresh();
    }

    // What the editor holds, as a column definition: the scope, the inherit choice and the rule.
    public Dataset.ColumnDefinitionMissingDto DefinitionDraft => new()
    {
        AppliesToFile = _isFileScope,
        Inherits = !_isFileScope && _inherit.IsChecked == true,
        Spec = Draft(),
        InheritWasOffered = _seededOffersInherit,
        TextForm = _isTextColumn
    };

    // What the fields hold, in the one treatment shape. null means no treatment at all.
    private Dataset.MissingSpecDto? Draft()
    {
        if (_inherit.IsChecked == true) return null;
        // A file scope keeps whatever codes the box holds regardless of the column's type, while a
        // per-column editor reads them only on a text column.
        var strings = _isText || _isFileScope
            ? (_codes.Text ?? "").Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).ToList()
            : [];
        // A text column's rule holds only text codes; any range or discrete posture is ignored.
        if (_isText)
            return strings.Count > 0 ? new() { StringCodes = strings } : null;
        Dataset.MissingSpecDto result;
        if (_disc.IsChecked == true)
        {
            // Blank or unreadable boxes are dropped, so entering only the third box yields a
            // single code.
            result = new() { Discrete = [.. new[] { _d1.Text, _d2.Text, _d3.Text }.Select(Num).Where(v => v.HasValue).Select(v => v!.Value)] };
        }
        else if (_range.IsChecked == true)
        {
            result = new() { RangeLow = Num(_low.Text), RangeHigh = Num(_high.Text) };
            // A range keeps its one extra code as the sole entry of Discrete, which SeedFields
            // reads back as Discrete[0].
            if (Num(_rangeDiscrete.Text) is double single) result.Discrete.Add(single);
        }
        else result = new();
        result.StringCodes = strings;
        // A range counts only with both ends set and low not above high; an inverted range such as
        // 9 to 3 yields no treatment unless discrete or text codes remain.
        return result.RangeLow is double lo && result.RangeHigh is double hi && lo <= hi || result.Discrete.Count > 0 || result.StringCodes.Count > 0 ? result : null;
    }

    /// <summary>
    /// Unlike Draft, an own posture with nothing entered still gives an empty rule rather than
    /// null, so null here means only inheriting.
    /// </summary>
    private Dataset.MissingSpecDto? DraftRule() =>
        _inherit.IsChecked != true ? Draft() ?? new() : null;

    // settledPreview marks the value-entry events; scope and posture changes fire as deliberate
    // actions.
    private void Refresh(bool settledPreview = false)
    {
        bool inherit = _inherit.IsChecked == true;
        // If inheriting stops being offered while it is chosen, the choice falls back to no
        // treatment so a hidden radio stays unselected.
        if (!_offersInherit && inherit) { _none.IsChecked = true; inherit = false; }
        _fileNote.Visibility = _isFileScope ? Visibility.Visible : Visibility.Collapsed;
        _inherit.Visibility = _offersInherit ? Visibility.Visible : Visibility.Collapsed;
        _none.Content = (_isText ? Loc.T("Set for this column") : Loc.T("No missing values"));
        // A text column without an inherit choice has just the one posture, so its radio is
        // hidden.
        _none.Visibility = _isText && !_offersInherit ? Visibility.Collapsed : Visibility.Visible;
        // A text column has no discrete or range codes, only the codes box.
        _disc.Visibility = _range.Visibility = _isText ? Visibility.Collapsed : Visibility.Visible;
        _discRow.Visibility = !_isText && _disc.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        _rangeRow.Visibility = !_isText && _range.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        _plusRow.Visibility = _rangeRow.Visibility;
        // Text codes show for a text column and for any file-scope rule, but never while
        // inheriting.
        _codesBlock.Visibility = ((_isText || _isFileScope) && !inherit) ? Visibility.Visible : Visibility.Collapsed;
        _codesLabel.Text = _isText ? Loc.T("Codes, one per line") : Loc.T("Text codes, one per line");
        _codes.Height = _isText ? 70 : 50;
        // Value edits go through the settle coalescer as incidental so typing does not refresh the
        // preview on every keystroke.
        if (settledPreview) _previewSettle.Incidental(RefreshPreview);
        else _previewSettle.Deliberate(RefreshPreview);
    }

    // An own rule wins; with none, the column inherits whenever inheriting is offered.
    private void Seed()
    {
        SeedFields(_seededOwnSpec);
        // With no own rule the inherit radio is chosen only when offered; otherwise SeedFields has
        // already chosen no treatment.
        if (_seededOwnSpec == null && _offersInherit) _inherit.IsChecked = true;
    }

    // The fields' half of seeding, so a scope switch can refill them with another rule.
    private void SeedFields(Dataset.MissingSpecDto? m)
    {
        // Every box is cleared first so a switch to a rule of another shape leaves no stale codes
        // behind.
        _d1.Text = _d2.Text = _d3.Text = _low.Text = _high.Text = _rangeDiscrete.Text = _codes.Text = "";
        if (m == null)
        {
            _none.IsChecked = true;
            return;
        }
        _codes.Text = string.Join("\n", m.StringCodes);
        // The range test matches Draft's, so a seeded rule reads back the same as it was built.
        if (m.RangeLow is double lo && m.RangeHigh is double hi && lo <= hi)
        {
            _range.IsChecked = true;
            _low.Text = CodeText(lo);
            _high.Text = CodeText(hi);
            if (m.Discrete.Count > 0) _rangeDiscrete.Text = CodeText(m.Discrete[0]);
        }
        else if (m.Discrete.Count > 0)
        {
            _disc.IsChecked = true;
            TextBox[] discretePlaces = [_d1, _d2, _d3];
            // Only the first three discrete codes have boxes; any beyond them are not shown and
            // are lost on the next Draft.
            for (int i = 0; i < m.Discrete.Count && i < discretePlaces.Length; i++) discretePlaces[i].Text = CodeText(m.Discrete[i]);
        }
        else _none.IsChecked = true;
    }

    private static double? Num(string s) => StatsFormat.FieldNumber(s ?? "");
    private static string CodeText(double v) => StatsFormat.FieldTextExact(v);
}
