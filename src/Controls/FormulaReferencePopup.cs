/*
 * Shows a popup below an anchor that lists the dataset's columns and formula functions. It inserts
 * the chosen column reference or function call into a formula text box. The selected parameter
 * column filters the function catalog to entries that apply to that column's kind (numeric, date
 * or text). Once a search term is typed, the kind filter is dropped and every function whose
 * signature, name or summary contains the term is shown instead. RebuildList reruns on each
 * parameter or search change and groups the results by category. A static field tracks the most
 * recently shown popup and is cleared when that popup closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Column and function reference popup that inserts into a formula box.
/// </summary>
internal sealed partial class FormulaReferencePopup
{
    private readonly Dataset _ds;
    private readonly TextBox _target;
    private readonly System.Windows.Controls.Primitives.Popup _popup;
    private readonly ComboBox _param = new() { Width = 160 };
    private readonly TextBox _search = new();
    private readonly TextBlock _filterNote = new() { FontSize = StratumTheme.ExplanationSize, Foreground = StratumTheme.SecondaryText, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 0) };
    private readonly StackPanel _listPanel = new() { Margin = new Thickness(6) };
    /// <summary>
    /// Holds the latest popup, which Show overwrites. The Closed handler clears it only if it still
    /// points to the closing instance, so an older popup closing does not wipe a newer one.
    /// </summary>
    private static FormulaReferencePopup? _open;

    /// <summary>
    /// The constructor opens the popup itself, so Show needs no further call.
    /// </summary>
    public static void Show(UIElement anchor, Dataset ds, TextBox target) => _open = new FormulaReferencePopup(anchor, ds, target);

    private void Insert(string snippet, string column) => AppendInto(_target, snippet, column);

    /// <summary>
    /// Puts <paramref name="snippet"/> in the formula box in place of its selection (at the caret
    /// when nothing is selected) and leaves the caret after it. <paramref name="column"/> is the
    /// parameter the snippet was built for.
    /// </summary>
    private static void AppendInto(TextBox target, string snippet, string column)
    {
        // The selection start is read before SelectedText replaces the selection. Start plus
        // snippet length puts the caret just after the inserted text; for example, start 7 with a
        // 5-character snippet gives caret 12.
        int at = target.SelectionStart;
        target.SelectedText = snippet;
        target.CaretIndex = at + snippet.Length;
        target.Focus();
    }

    private FormulaReferencePopup(UIElement anchor, Dataset ds, TextBox target)
    {
        _ds = ds; _target = target;
        _popup = new System.Windows.Controls.Primitives.Popup { PlacementTarget = anchor, Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom, StaysOpen = false, AllowsTransparency = true };
        _popup.Closed += (_, _) => { if (ReferenceEquals(_open, this)) _open = null; };

        // Parameter type drives which functions show by default.
        for (var j = 0; j < ds.ColumnCount; j++)
            _param.Items.Add(new ComboBoxItem { Content = ds.ColumnNames[j], Tag = j });
        // Selecting the first column makes the list open already filtered by that column's kind.
        // With no columns, SelectedKind returns null and the full catalog shows.
        if (_param.Items.Count > 0) _param.SelectedIndex = 0;

        var insertCol = new Button { Content = Loc.T("Insert Column"), Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(8, 0, 0, 0) };
        // Does nothing when no parameter is selected. Otherwise it inserts the dataset's reference
        // form of the column name and closes the popup.
        insertCol.Click += (_, _) => { if (SelectedParam.Length > 0) { Insert(Dataset.FormulaColumnReference(SelectedParam), SelectedParam); _popup.IsOpen = false; } };
        var paramRow = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        paramRow.Children.Add(new TextBlock { Text = Loc.T("Parameter:"), Foreground = DataDialogUi.Gray, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        paramRow.Children.Add(_param); paramRow.Children.Add(insertCol);

        var top = new StackPanel { Margin = new Thickness(12, 10, 12, 8) };
        top.Children.Add(paramRow); top.Children.Add(_filterNote);
        var searchRow = new StackPanel { Margin = new Thickness(12, 8, 12, 8) };
        searchRow.Children.Add(new TextBlock { Text = Loc.T("Search functions"), FontSize = 11 * StratumTheme.InterfaceScale, Foreground = DataDialogUi.Gray });
        searchRow.Children.Add(_search);
        _param.SelectionChanged += (_, _) => RebuildList();
        _search.TextChanged += (_, _) => RebuildList();

        var panel = new StackPanel { Width = 430 };
        panel.Children.Add(top); panel.Children.Add(Divider()); panel.Children.Add(searchRow); panel.Children.Add(Divider());
        panel.Children.Add(new ScrollViewer { Content = _listPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 440 });

        _popup.Child = new Border { Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(200, 200, 200)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(6), Child = panel };
        // Sets the inherited font size on the popup root, so text without its own size uses the
        // theme body size.
        System.Windows.Documents.TextElement.SetFontSize(_popup.Child, StratumTheme.BodySize);
        // The list is built before the popup opens, so it shows content at once.
        RebuildList(); _popup.IsOpen = true;
        _search.Focus();
    }

    /// <summary>
    /// Reads the column name stored as Content in the constructor, or an empty string when nothing
    /// is selected.
    /// </summary>
    private string SelectedParam => (_param.SelectedItem as ComboBoxItem)?.Content as string ?? "";
    /// <summary>
    /// Tag holds the column index; the value is -1 when nothing is selected.
    /// </summary>
    private int SelectedParamIndex => (_param.SelectedItem as ComboBoxItem)?.Tag is int i ? i : -1;

    private string? SelectedKind()
    {
        var idx = SelectedParamIndex;
        if (idx < 0) return null;
        // Numeric and Date map to their own kinds, and every other column type counts as text.
        // These strings are matched against each entry's Applies list.
        return _ds.ColumnTypes[idx] switch { Native.StratumColumnType.Numeric => "numeric", Native.StratumColumnType.Date => "date", _ => "text" };
    }

    private void RebuildList()
    {
        _listPanel.Children.Clear();
        // The search term is trimmed and lower-cased, and each field is lower-cased as well, so
        // matching is a case-insensitive substring test.
        var q = _search.Text.Trim().ToLowerInvariant();
        var kind = SelectedKind();

        var catalog = _ds.FormulaFunctionCatalog();
        // A search term overrides the kind filter. Typing "sum" lists every function whose text
        // contains it, whatever the selected column's kind.
        IEnumerable<FormulaFunctionEntry> filtered = q.Length > 0
            ? catalog.Where(e => e.Signature.ToLowerInvariant().Contains(q)
                               || e.Name.ToLowerInvariant().Contains(q)
                               || e.Summary.ToLowerInvariant().Contains(q))
            : (kind != null ? catalog.Where(e => e.Applies.Contains(kind!)) : catalog);

        // The note explaining the kind filter appears only while that filter is in effect: a
        // parameter is selected and the search box is empty.
        _filterNote.Text = (kind != null && q.Length == 0)
            ? Loc.Fill("Showing functions for %@ columns — search to see all.", Loc.ParamKindName(kind))
            : "";
        _filterNote.Visibility = _filterNote.Text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

        var list = filtered.ToList();
        if (list.Count == 0)
        {
            _listPanel.Children.Add(new TextBlock { Text = Loc.T("No matching functions"), Foreground = DataDialogUi.Gray, Margin = new Thickness(4) });
            return;
        }

        // GroupBy keeps categories in the order they first appear in the catalog. Only the entries
        // within each group are sorted, by signature ignoring case.
        foreach (var group in list.GroupBy(e => e.Category))
        {
            // Human heading; falls back to the category key.
            var heading = group.First().CategoryLabel is { Length: > 0 } l ? l : group.Key;
            _listPanel.Children.Add(new TextBlock { Text = heading, FontWeight = FontWeights.SemiBold, Foreground = DataDialogUi.Gray, Margin = new Thickness(2, 8, 0, 2) });
            foreach (var doc in group.OrderBy(e => e.Signature, StringComparer.OrdinalIgnoreCase))
                _listPanel.Children.Add(Row(doc));
        }
    }

    private UIElement Row(FormulaFunctionEntry doc)
    {
        var content = new StackPanel();
        content.Children.Add(new TextBlock { Text = doc.Signature, FontFamily = new FontFamily("Consolas") });
        content.Children.Add(StratumTheme.Explanation(doc.Summary));
        var b = new Button { Content = content, HorizontalContentAlignment = HorizontalAlignment.Left, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(4, 3, 4, 3), ToolTip = doc.Summary, Cursor = System.Windows.Input.Cursors.Hand };
        // The insert text is built at click time from the signature and the parameter selected
        // then. A parameter change after the list was built is therefore still honoured.
        b.Click += (_, _) => { Insert(Dataset.FormulaInsertText(doc.Signature, SelectedParam), SelectedParam); _popup.IsOpen = false; };
        return b;
    }

    private static Border Divider() => new() { Height = 1, Background = new SolidColorBrush(Color.FromRgb(224, 224, 224)) };
}
