/*
 * Builds the WPF dialogs that reshape a dataset: joining it with another dataset on key columns,
 * splitting columns against pivot columns, stacking columns into a new table, and naming the
 * columns to add for principal components or cluster numbers. Most dialogs keep their controls in
 * fields and recompute enabled state and notes from them as the user edits. Apply or Confirm then
 * reads the controls back into a request or into result properties. The merge and stack dialogs
 * serialize their request to JSON with Dataset.JsonOpts and pass it, tagged "merge" or "stack", to
 * a given Document or to the window holding the source dataset. The split dialog changes the
 * dataset in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls
{
    /// <summary>Merge dialog: joins a dataset with another one by key columns, with per-operation options.</summary>
    public sealed partial class MergeDataDialog : Window
    {
        /// <summary>Defaults for re-opening the dialog (e.g. after a join that left rows hidden by a filter).</summary>
        public sealed class Preset
        {
            /// <summary>
            /// Operation starts as "Inner" and both keys start as empty strings rather than null;
            /// OtherKey starts null.
            /// </summary>
            public string Operation { get; set; } = "Inner";
            public string? LeftKey { get; set; } = "";
            public string? RightKey { get; set; } = "";
            public string? OtherKey { get; set; }
            public bool AddNewRows { get; set; }
        }

        private readonly Dataset _left;
        private readonly List<Dataset> _others = new();
        private readonly IReadOnlyList<MergeOperation> _ops;
        private readonly ComboBox _other, _leftKey, _rightKey;
        /// <summary>
        /// Position in _ops of the chosen operation, set by the segmented control; SelectedOp
        /// yields null for any value outside 0 to _ops.Count - 1.
        /// </summary>
        private int _operationIndex = 0;
        private readonly TextBlock _detail;
        private readonly CheckBox _addNewRows;
        private readonly TextBlock _scopeNote;
        private Button _primary;
        /// <summary>
        /// When set, Apply adds the merged table to this document; when null, it goes to the window
        /// holding the left dataset.
        /// </summary>
        private readonly Document? _place;

        public MergeDataDialog(Dataset left) : this(left, null, null) { }

        /// <summary>
        /// Lays out a 4-row, 3-column grid: labels in column 0, the left side in column 1 and the
        /// right side in column 2, with the operation selector spanning both data columns in the
        /// last row.
        /// </summary>
        private UIElement BuildForm()
        {
            // Header size follows StratumTheme.InterfaceScale, e.g. a scale of 1.2 gives 11 × 1.2
            // = 13.2.
            static TextBlock Head(string t) => new TextBlock { Text = Loc.T(t), FontWeight = FontWeights.SemiBold, FontSize = 11.0 * StratumTheme.InterfaceScale, Foreground = DataDialogUi.Gray };
            static TextBlock Lbl(string t) => new TextBlock { Text = Loc.T(t), VerticalAlignment = VerticalAlignment.Center };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200) });
            for (int i = 0; i < 4; i++) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            void Place(UIElement e, int r, int c, int span = 1)
            {
                Grid.SetRow(e, r); Grid.SetColumn(e, c);
                if (span > 1) Grid.SetColumnSpan(e, span);
                // Every placed element gets the same top and right spacing, so the cells line up
                // without margins on each control.
                e.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 5, 10, 0));
                grid.Children.Add(e);
            }
            Place(Head("Left"), 0, 1); Place(Head("Right"), 0, 2);
            Place(Lbl("Dataset:"), 1, 0); Place(new TextBlock { Text = _left.Name, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center }, 1, 1); Place(_other, 1, 2);
            Place(Lbl("Key:"), 2, 0);    Place(_leftKey, 2, 1); Place(_rightKey, 2, 2);
            Place(Lbl("Operation:"), 3, 0);
            // Picking a segment stores its index and calls Refresh, so the detail text, the
            // add-new-rows box and the primary caption follow the chosen operation.
            var opSeg = DataDialogUi.Segmented(null, _ops.Select(o => o.Label).ToList(), _operationIndex, i => { _operationIndex = i; Refresh(); });
            Place(opSeg, 3, 1, 2);
            return grid;
        }

        /// <summary>
        /// The other-dataset combo holds ComboBoxItems whose Tag is the Dataset; no selection or
        /// any other item kind yields null.
        /// </summary>
        private Dataset? SelectedOther => _other.SelectedItem is ComboBoxItem it ? it.Tag as Dataset : null;
        private MergeOperation? SelectedOp => _operationIndex >= 0 && _operationIndex < _ops.Count ? _ops[_operationIndex] : null;

        // Use the first column name both datasets share as the key, else each one's first column.
        private void SeedKeys()
        {
            var leftNames = _left.ColumnNames;
            var rightNames = SelectedOther?.ColumnNames ?? Array.Empty<string>();
            // Only the right key list is rebuilt for the newly chosen dataset; the left list is
            // left as it is.
            _rightKey.Items.Clear();
            foreach (var n in rightNames) _rightKey.Items.Add(n);
            // Matching keeps left-column order, e.g. left [id, date] and right [date, id] picks
            // id; with no other dataset the right names are empty, so both combos fall back to the
            // first column or index -1.
            string? common = leftNames.FirstOrDefault(n => rightNames.Contains(n));
            if (common != null) { _leftKey.SelectedItem = common; _rightKey.SelectedItem = common; }
            else { _leftKey.SelectedIndex = leftNames.Count > 0 ? 0 : -1; _rightKey.SelectedIndex = rightNames.Count > 0 ? 0 : -1; }
        }

        private void Refresh()
        {
            var op = SelectedOp;
            _detail.Text = op?.Detail ?? "";
            _addNewRows.Visibility = op?.IsUpdate == true ? Visibility.Visible : Visibility.Collapsed;
            _primary.Content = op?.Verb ?? Loc.T("Join");
            // The primary button needs another dataset and a key on both sides; Apply separately
            // returns early without an operation or another dataset.
            _primary.IsEnabled = SelectedOther != null && _leftKey.SelectedItem != null && _rightKey.SelectedItem != null;
            string note = "";
            long srcLeft = _left.FilteredRowCount();
            // The note appears only when a filter hides left rows, e.g. 80 of 100 rows gives a
            // note and 100 of 100 gives none; a missing other dataset counts as 0 rows.
            if (srcLeft < _left.RowCount) note = StatsFormat.JoinFilterScope(srcLeft, _left.RowCount, SelectedOther?.RowCount ?? 0);
            _scopeNote.Text = note;
            _scopeNote.Visibility = note.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Apply()
        {
            var op = SelectedOp; var other = SelectedOther;
            if (op == null || other == null) return;
            var req = new MergeRequest { Operation = op.Key };
            // A missing key selection becomes an empty string rather than null.
            req.LeftKey = _leftKey.SelectedItem as string ?? "";
            req.RightKey = _rightKey.SelectedItem as string ?? "";
            // An indeterminate check box counts as unchecked.
            req.AddNewRows = _addNewRows.IsChecked ?? false;
            string args = JsonSerializer.Serialize(req, Dataset.JsonOpts);
            if (_place != null) _place.AddDerived(_left, "merge", args, other);
            else MainWindow.WindowHolding(_left)?.AddTableFrom(_left, "merge", args, other);
            // Set to false on this path as well; if no window holds _left, the null-conditional
            // call skips the add.
            DialogResult = false;
        }
    }

    /// <summary>Split-columns dialog: pick the columns to split and the pivot columns; applies in place.</summary>
    public sealed partial class SplitColumnsDialog : Window
    {
        private readonly Dataset _ds;
        /// <summary>
        /// _params holds the columns to split and _pivots the pivot columns; Apply needs at least
        /// one checked in each.
        /// </summary>
        private readonly ColumnCheckList _params, _pivots;
        private readonly CheckBox _delete;
        private Button _split;
        private readonly TextBlock _refusal;

        // Returns true when columns were split (the table is changed in place).
        public SplitColumnsDialog(Dataset ds, IReadOnlyList<int> seed) : this(ds, seed, null, null, false) { }

        // Re-open with assignments and options pre-filled.
        public SplitColumnsDialog(Dataset ds, IReadOnlyList<int> columns, IReadOnlyList<int> pivots, bool deleteOriginals)
            : this(ds, columns.Concat(pivots).ToList(), columns, pivots, deleteOriginals) { }

        private SplitColumnsRequest Request() => new()
        {
            Columns = _params.Selected,
            Pivots = _pivots.Selected,
            DeleteOriginals = _delete.IsChecked == true,
        };

        /// <summary>
        /// A null or empty message hides the block.
        /// </summary>
        private void ShowRefusal(string? message)
        {
            _refusal.Text = message ?? "";
            _refusal.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Apply()
        {
            if (!_params.Any || !_pivots.Any) return;
            // On success, true closes the dialog and tells the caller the table changed.
            if (_ds.SplitColumns(Request())) { DialogResult = true; return; }
            // On failure the native layer's last error is shown and the Split button is disabled.
            ShowRefusal(StratumNative.LastError());
            _split.IsEnabled = false;
        }
    }

    /// <summary>Stack-columns dialog: pick the columns to stack plus optional output, value and descriptor names; adds the stacked table as a new table.</summary>
    public sealed partial class StackColumnsDialog : Window
    {
        private readonly Dataset _ds;
        private readonly ColumnCheckList _cols;
        private readonly TextBox _output, _value, _descriptor;
        private readonly CheckBox _eliminate, _dropOthers, _runFollowUp;
        private Button _stack;
        /// <summary>
        /// Named follow-up action; its toggle is shown only when StratumNative gives it a non-empty
        /// label.
        /// </summary>
        private readonly string? _followUp;
        private readonly Action<AskFollowUpMade>? _reportFollowUp;
        private readonly Document? _place;

        public StackColumnsDialog(Dataset ds, IReadOnlyList<int> seed,
            string? followUp = null, Action<AskFollowUpMade>? reportFollowUp = null, Model.AskStackSetup? stack = null, Document? place = null)
            : this(ds, seed)
        {
            _followUp = followUp;
            _reportFollowUp = reportFollowUp;
            _place = place;
            // Offer the follow-up when the caller named one.
            if (followUp != null && StratumNative.FollowUpToggleLabel(followUp) is string label and not "")
            {
                _runFollowUp.Content = new TextBlock { Text = label, TextWrapping = TextWrapping.Wrap, MaxWidth = 240 };
                _runFollowUp.Visibility = Visibility.Visible;
            }
            // Preset values override the defaults; empty names leave the existing text in place.
            if (stack != null)
            {
                _eliminate.IsChecked = stack.EliminateMissing;
                _dropOthers.IsChecked = stack.DropOthers;
                if (!string.IsNullOrEmpty(stack.ValueName)) _value.Text = stack.ValueName;
                if (!string.IsNullOrEmpty(stack.DescriptorName)) _descriptor.Text = stack.DescriptorName;
            }
        }

        /// <summary>
        /// Stacking needs at least two selected columns; Apply repeats the check.
        /// </summary>
        private void Refresh() => _stack.IsEnabled = _cols.Selected.Count >= 2;

        private void Apply()
        {
            if (_cols.Selected.Count < 2) return;
            // Names are trimmed, so whitespace-only input becomes an empty string.
            var req = new StackColumnsRequest { Columns = _cols.Selected, ValueName = _value.Text.Trim(), DescriptorName = _descriptor.Text.Trim(), OutputName = _output.Text.Trim(),
                EliminateMissing = _eliminate.IsChecked == true, DropOthers = _dropOthers.IsChecked == true };
            string args = System.Text.Json.JsonSerializer.Serialize(req, Dataset.JsonOpts);
            // The document path passes no callback, so the follow-up never runs there.
            if (_place != null) _place.AddDerived(_ds, "stack", args);
            else MainWindow.WindowHolding(_ds)?.AddTableFrom(_ds, "stack", args, null, made =>
            {
                // The follow-up runs only on the window path, when at least one table was made, a
                // follow-up was named and its box is checked, and only on the first made table.
                if (made.Count > 0 && _followUp is { } followUp && _runFollowUp.IsChecked == true)
                {
                    var run = made[0].RunFollowUp(followUp, req.ValueName, req.DescriptorName);
                    // A report is sent only for a non-empty line; the table is passed only when
                    // cards exist, together with the first card or null.
                    if (run.Line.Length > 0) _reportFollowUp?.Invoke(new(run.Line, run.Cards.Count > 0 ? made[0] : null!, run.Cards.FirstOrDefault()));
                }
            });
            DialogResult = false;
        }
    }

    /// <summary>Add-principal-components dialog: pick how many component columns to add, their name prefix, and whether to standardize first.</summary>
    public sealed partial class AddPrincipalComponentsDialog : Window
    {
        private CountStepper _count;
        private readonly TextBox _prefix;
        private readonly CheckBox _standardized;
        private readonly TextBlock _warn;
        private readonly HashSet<string> _existing;

        public int Count => _count.Take();
        /// <summary>
        /// A blank prefix falls back to "PC".
        /// </summary>
        public string Prefix { get { string p = _prefix.Text.Trim(); return p.Length == 0 ? "PC" : p; } }
        public bool Standardized => _standardized.IsChecked == true;

        /// <summary>
        /// Callers read Count, Prefix and Standardized after a true DialogResult.
        /// </summary>
        private void Confirm() { DialogResult = true; Close(); }
        private void PrefixChanged(object a, TextChangedEventArgs b) => UpdateWarning();
    }

    /// <summary>Add-cluster-column dialog: name the new column of cluster numbers; warns when the name is already taken.</summary>
    public sealed class AddClusterColumnDialog : Window
    {
        private readonly TextBox _name;
        private readonly TextBlock _warn;
        private readonly HashSet<string> _existing;
        private Button _add;
        private readonly string _default;

        /// <summary>Names the new column of cluster numbers, starting from <paramref name="defaultName"/>;
        /// a name already among <paramref name="existing"/> is refused.</summary>
        public AddClusterColumnDialog(string defaultName, IEnumerable<string> existing)
        {
            Title = Loc.T("Add Cluster Column");
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            _default = defaultName;
            // Duplicate checks use the default string comparer, so "cluster" does not clash with
            // "Cluster".
            _existing = new HashSet<string>(existing);
            _name = new TextBox { Text = defaultName };
            _name.TextChanged += NameChanged;
            _warn = new TextBlock { Foreground = DataDialogUi.Orange, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 6, 0, 0) };
            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Add Cluster Column"));
            body.Children.Add(new TextBlock { Text = Loc.T("Column name:"), Margin = new Thickness(0, 6, 0, 4) });
            body.Children.Add(_name);
            body.Children.Add(_warn);
            // Buttons supplies the Add button through _add, which UpdateWarning needs, so the
            // first check must come after this line.
            body.Children.Add(DataDialogUi.Buttons(this, "Add", Confirm, out _add));
            Content = body;
            // The initial check disables Add straight away when the default name is already taken.
            UpdateWarning();
            // Selecting all on load lets typing replace the default name.
            Loaded += (_, _) => { _name.Focus(); _name.SelectAll(); };
        }

        /// <summary>
        /// A blank entry falls back to the default name, even though Add stays disabled while the
        /// box is blank.
        /// </summary>
        public string ColumnName { get { string s = _name.Text.Trim(); return s.Length == 0 ? _default : s; } }

        private void UpdateWarning()
        {
            string s = _name.Text.Trim();
            // Input is trimmed first, e.g. " Cluster " matches an existing "Cluster" and counts as
            // a duplicate.
            bool dup = s.Length > 0 && _existing.Contains(s);
            _warn.Text = dup ? Loc.Fill("A column named “%@” already exists — choose another name.", s) : "";
            // Add is enabled only for a non-empty name not already present.
            _add.IsEnabled = s.Length > 0 && !dup;
        }

        private void Confirm() { DialogResult = true; Close(); }
        private void NameChanged(object a, TextChangedEventArgs b) => UpdateWarning();
    }
}
