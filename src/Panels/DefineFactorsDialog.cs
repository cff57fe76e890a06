/*
 * Edits a private copy of a repeated-measures draft: its within-subject factors, their level
 * counts and level names, and which column fills each cell of the design. Each change is passed to
 * the dataset's RepeatedMeasuresDesign, which returns a design (or null) carrying the level
 * limits, cell labels, column choices, cell list and messages. Refresh then copies the design's
 * cells back into the draft and redraws the derived sections. Level counts and level names are
 * first tried on a copy of the draft and kept only when a design comes back within MaxCells. Done
 * commits pending level-name text, stores a copy in Result and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels
{
    /// <summary>Define within-subject factors and their level names, and map each cell of the design to a
    /// column.</summary>
    public sealed partial class DefineFactorsDialog : Window
    {
        /// <summary>
        /// Grid columns are 140 wide, and headers and pickers get an 8-unit left margin, so 132 + 8
        /// fills one column exactly.
        /// </summary>
        private const double CellWidth = 132;

        /// <summary>
        /// Controls of one factor's row, kept so SyncFactorRows can update them in place; a row's
        /// position in _rows equals its factor's index in the draft.
        /// </summary>
        private sealed class FactorRow
        {
            public TextBox Name;
            public CountStepper Levels;
            public Button Remove;
            public TextBox Names;
        }

        private readonly Dataset _ds;
        /// <summary>
        /// The dialog's own working copy. SetLevels and ApplyNames replace it whole, while name
        /// edits, cell pickers, add and remove change it in place.
        /// </summary>
        private RepeatedMeasuresDraft _draft;
        /// <summary>
        /// The last design obtained; Refresh keeps it when the dataset returns null, so limits and
        /// labels stay at the last accepted state.
        /// </summary>
        private RepeatedMeasuresDesign _design;
        /// <summary>
        /// Level-name text per factor as typed, held apart from the draft until ApplyNames commits
        /// it; a full Refresh resets it from the design's LevelNamesTexts.
        /// </summary>
        private List<string> _namesText;
        private readonly List<FactorRow> _rows = new List<FactorRow>();
        private readonly StackPanel _factorRows;
        private readonly ContentControl _cells;
        private readonly Button _addFactor, _clearCells;
        private readonly TextBlock _failure;
        private readonly DockPanel _warning;
        private readonly TextBlock _warningText;

        /// <summary>
        /// Stays null unless Done runs.
        /// </summary>
        public RepeatedMeasuresDraft Result { get; private set; }

        /// <summary>Opens on a copy of <paramref name="draft"/>; <see cref="Result"/> holds the edited
        /// draft once Done is clicked.</summary>
        public DefineFactorsDialog(Dataset ds, RepeatedMeasuresDraft draft)
        {
            _ds = ds;
            _draft = Copy(draft);
            // An empty design stands in when none comes back, because Refresh falls back to
            // _design and the first factor rows read its limits.
            _design = ds.RepeatedMeasuresDesign(_draft) ?? new RepeatedMeasuresDesign();
            _namesText = new List<string>();
            Title = Loc.T("Define Factors");
            Width = 640;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Define Factors"));
            body.Children.Add(SectionTitle("Within-Subject Factors"));
            _factorRows = new StackPanel();
            body.Children.Add(_factorRows);
            _addFactor = new Button { Content = Loc.T("Add Factor"), HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(0, 4, 0, 0) };
            _addFactor.Click += OnAddFactor;
            body.Children.Add(_addFactor);
            _failure = new TextBlock { Foreground = DataDialogUi.Orange, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0), Visibility = Visibility.Collapsed };
            body.Children.Add(_failure);

            var cellsHead = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 16, 0, 0) };
            cellsHead.Children.Add(SectionTitle("Cells"));
            cellsHead.Children.Add(CellsButton("Fill by Position", OnFillByPosition));
            cellsHead.Children.Add(CellsButton("Match Names", OnMatchNames));
            _clearCells = CellsButton("Clear", OnClearCells);
            cellsHead.Children.Add(_clearCells);
            body.Children.Add(cellsHead);
            _cells = new ContentControl();
            body.Children.Add(new ScrollViewer
            {
                Content = _cells, MaxHeight = 360,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            });
            _warningText = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = DataDialogUi.Orange };
            _warning = new DockPanel { Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };
            _warning.Children.Add(_warningText);
            body.Children.Add(_warning);
            body.Children.Add(DataDialogUi.Buttons(this, "Done", Done, out _));
            Content = body;
            // The first full refresh builds the factor rows, level-name fields and cell section
            // from the copied draft.
            Refresh(true);
        }

        private static Button CellsButton(string label, RoutedEventHandler click)
        {
            var b = new Button { Content = Loc.T(label), Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(10, 0, 0, 6),
                VerticalAlignment = VerticalAlignment.Center };
            b.Click += click;
            return b;
        }

        /// <summary>One factor's row: its name, its level stepper and remove button, then its level
        /// names. Edits reach the draft through the design checks.</summary>
        private UIElement BuildFactorRow(int index)
        {
            // The maximum is passed as a lambda over the _design field, so the stepper reads the
            // limit of whichever design is current, not the one at build time.
            var row = new FactorRow
            {
                Name = new TextBox { Width = 160, VerticalContentAlignment = VerticalAlignment.Center },
                Levels = new CountStepper(_draft.Factors[index].Levels, _design.LevelMin, () => _design.LevelMax),
                Remove = new Button { Content = "✕", ToolTip = Loc.T("Remove this factor"), Padding = new Thickness(6, 0, 6, 0),
                    Margin = new Thickness(10, 0, 0, 0) },
                Names = new TextBox { Margin = new Thickness(0, 4, 0, 0), ToolTip = Loc.T("Level names, separated by commas") },
            };
            // The name goes straight into the draft without a design check; the guard skips the
            // write if the factor list has shrunk below this row's index.
            row.Name.TextChanged += (_, _) => { if (index < _draft.Factors.Count) _draft.Factors[index].Name = row.Name.Text; };
            // The cell labels read the factor names, so they are recomputed once the name is left.
            row.Name.LostFocus += (_, _) => Refresh(false);
            // Both stepping and submitting go through SetLevels, so a level count that the design
            // rejects never reaches the draft.
            row.Levels.Stepped += () => SetLevels(index, row.Levels.Current);
            row.Levels.Submitted += () => SetLevels(index, row.Levels.Take());
            row.Remove.Click += (_, _) => RemoveFactor(index);
            // Typing only updates _namesText; the draft changes when the field loses focus and
            // ApplyNames accepts the text.
            row.Names.TextChanged += (_, _) => { if (index < _namesText.Count) _namesText[index] = row.Names.Text; };
            row.Names.LostFocus += (_, _) => ApplyNames(index);
            _rows.Add(row);

            var line = new StackPanel { Orientation = Orientation.Horizontal };
            line.Children.Add(row.Name);
            line.Children.Add(new TextBlock { Text = Loc.T("Levels"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 4, 0) });
            row.Levels.AddTo(line);
            line.Children.Add(row.Remove);
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
            panel.Children.Add(line);
            panel.Children.Add(row.Names);
            return panel;
        }

        private static TextBlock SectionTitle(string key)
        {
            return new TextBlock
            {
                Text = Loc.T(key),
                Foreground = DataDialogUi.Gray,
                Margin = new Thickness(0, 0, 0, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>Recompute the derived sections from the draft. With <paramref name="rebuildFactors"/> false the
        /// factor rows and their level name texts are left as they are.</summary>
        private void Refresh(bool rebuildFactors)
        {
            // The draft's cells are then replaced by a copy of the design's list, so the number of
            // cells follows the design after levels or factors change.
            _design = _ds.RepeatedMeasuresDesign(_draft) ?? _design;
            _draft.Cells = new List<string>(_design.Cells);

            if (rebuildFactors)
            {
                // Only a full refresh overwrites typed level names; a partial one leaves
                // in-progress text in the fields.
                _namesText = new List<string>(_design.LevelNamesTexts);
                SyncFactorRows();
            }

            BuildCells();
            _addFactor.IsEnabled = _design.CanAddFactor;
            // Clear is enabled only when at least one cell has a column.
            _clearCells.IsEnabled = _draft.Cells.Any(c => c.Length > 0);
            _failure.Text = _design.FailureMessage ?? "";
            _failure.Visibility = _design.FailureMessage != null ? Visibility.Visible : Visibility.Collapsed;
            _warningText.Text = _design.AssignmentWarning ?? "";
            _warning.Visibility = _design.AssignmentWarning != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SyncFactorRows()
        {
            // Rows are rebuilt only when the factor count changed, so every row's captured index
            // again matches its position; otherwise the existing controls are updated.
            if (_rows.Count != _draft.Factors.Count)
            {
                _rows.Clear();
                _factorRows.Children.Clear();
                for (int i = 0; i < _draft.Factors.Count; i++)
                    _factorRows.Children.Add(BuildFactorRow(i));
            }

            for (int i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                var factor = _draft.Factors[i];
                // Setting Text raises TextChanged, which writes back into the draft or _namesText,
                // so it is assigned only when it differs.
                if (row.Name.Text != factor.Name) row.Name.Text = factor.Name;
                string names = i < _namesText.Count ? _namesText[i] : "";
                if (row.Names.Text != names) row.Names.Text = names;
                row.Levels.Set(factor.Levels);
                // Minus and Plus are disabled at the design's bounds, e.g. with LevelMin 2 a
                // factor at 2 levels can only grow.
                row.Levels.Minus.IsEnabled = factor.Levels > _design.LevelMin;
                row.Levels.Plus.IsEnabled = factor.Levels < _design.LevelMax;
                row.Remove.IsEnabled = _design.CanRemoveFactor;
            }
        }

        private void SetLevels(int index, int levels)
        {
            // The change is tried on a copy; if no design comes back or CellCount exceeds
            // MaxCells, the method returns and _draft is unchanged.
            var next = Copy(_draft);
            next.Factors[index].Levels = levels;
            // Stale names would be picked up again if the factor is made large enough to need them.
            next.Factors[index].LevelNames = next.Factors[index].LevelNames.Take(Math.Max(0, levels)).ToList();
            var design = _ds.RepeatedMeasuresDesign(next);
            if (design == null || design.CellCount > design.MaxCells) return;
            _draft = next;
            Refresh(true);
        }

        private void ApplyNames(int i)
        {
            // All three lists are indexed by i, so a factor missing from any of them is skipped.
            if (i >= _draft.Factors.Count || i >= _namesText.Count || i >= _design.LevelNamesTexts.Count)
                return;
            // Text equal to the design's own rendering is not a change, so no new design is
            // computed.
            if (_namesText[i] == _design.LevelNamesTexts[i]) return;

            // The dataset parses the text into a new factor; a null result leaves the typed text
            // in place and the draft unchanged.
            var factor = Dataset.RepeatedMeasuresApplyLevelNames(_draft.Factors[i], _namesText[i]);
            if (factor == null) return;
            var next = Copy(_draft);
            next.Factors[i] = factor;
            var design = _ds.RepeatedMeasuresDesign(next);
            if (design == null || design.CellCount > design.MaxCells)
            {
                // Restore the text and the field rather than keep the rejected entry.
                _namesText[i] = _design.LevelNamesTexts[i];
                if (i < _rows.Count) _rows[i].Names.Text = _namesText[i];
                return;
            }
            _draft = next;
            Refresh(true);
        }

        private void AddFactor()
        {
            // The design's NextFactor is copied so the draft never shares its level-name list.
            _draft.Factors.Add(CopyFactor(_design.NextFactor));
            Refresh(true);
        }

        private void RemoveFactor(int index)
        {
            if (index < 0 || index >= _draft.Factors.Count) return;
            _draft.Factors.RemoveAt(index);
            Refresh(true);
        }

        /// <summary>Grid for two or more factors, a plain list for one.</summary>
        private void BuildCells()
        {
            // For one factor each cell is listed with its label; for two or more the last factor's
            // levels become grid columns.
            _cells.Content = _draft.Factors.Count >= 2 ? (UIElement)CellGrid() : CellList();
        }

        private UIElement CellList()
        {
            var list = new StackPanel();
            // Bounded by both the cell count and the label count, so a shorter label list shortens
            // the list.
            for (int i = 0; i < _design.CellCount && i < _design.CellLabels.Count; i++)
            {
                var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
                var label = new TextBlock
                {
                    Text = _design.CellLabels[i], Width = 200, TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 10, 0)
                };
                DockPanel.SetDock(label, Dock.Left);
                row.Children.Add(label);
                row.Children.Add(CellPicker(i));
                list.Children.Add(row);
            }
            return list;
        }

        private UIElement CellGrid()
        {
            // Row 0 holds the column headers and column 0 the row labels, hence one more row and
            // column than the cells need.
            var levels = _draft.Factors[_draft.Factors.Count - 1].Levels;
            var rows = _design.GridRowCount;
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 140 });
            for (int j = 0; j < levels; j++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            for (int i = 0; i <= rows; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            for (int j = 0; j < levels && j < _design.GridColumnLabels.Count; j++)
            {
                var h = new TextBlock
                {
                    Text = _design.GridColumnLabels[j], FontSize = 11 * StratumTheme.InterfaceScale,
                    Foreground = DataDialogUi.Gray, TextTrimming = TextTrimming.CharacterEllipsis,
                    Width = CellWidth, Margin = new Thickness(8, 0, 0, 6)
                };
                Grid.SetRow(h, 0);
                Grid.SetColumn(h, j + 1);
                grid.Children.Add(h);
            }

            for (int i = 0; i < rows && i < _design.GridRowLabels.Count; i++)
            {
                var rowLabel = new TextBlock
                {
                    Text = _design.GridRowLabels[i], TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 6)
                };
                Grid.SetRow(rowLabel, i + 1);
                Grid.SetColumn(rowLabel, 0);
                grid.Children.Add(rowLabel);

                for (int j = 0; j < levels; j++)
                {
                    // Cells run row by row: with 3 levels in the last factor, grid row 1 column 2
                    // is cell 1 * 3 + 2 = 5.
                    int index = i * levels + j;
                    // Positions past the design's cell count are left empty.
                    if (index >= _design.CellCount) continue;
                    var picker = CellPicker(index);
                    picker.Width = CellWidth;
                    picker.Margin = new Thickness(8, 0, 0, 6);
                    Grid.SetRow(picker, i + 1);
                    Grid.SetColumn(picker, j + 1);
                    grid.Children.Add(picker);
                }
            }
            return grid;
        }

        /// <summary>A picker for the column that fills a cell, with "None" as the first choice.</summary>
        private ComboBox CellPicker(int index)
        {
            // "None" takes index 0, so choice k of the design appears at index k + 1.
            var items = new List<string> { Loc.T("None") };
            items.AddRange(_design.Choices.Select(c => c.Label));
            string current = index < _draft.Cells.Count ? _draft.Cells[index] : "";
            // An empty cell selects None; a name not among the choices gives FindIndex -1, plus 1
            // is 0, so it also shows None.
            int selected = current.Length == 0 ? 0
                : _design.Choices.FindIndex(c => c.Name == current) + 1;
            var combo = new ComboBox
            {
                ItemsSource = items, SelectedIndex = Math.Max(0, selected),
                ToolTip = index < _design.CellLabels.Count ? _design.CellLabels[index] : null
            };
            combo.SelectionChanged += (_, _) =>
            {
                // SelectedIndex is -1 when the selection is cleared, and the cell list may have
                // shrunk since this picker was made; both cases are ignored.
                if (combo.SelectedIndex < 0 || index >= _draft.Cells.Count) return;
                _draft.Cells[index] = combo.SelectedIndex == 0 ? "" : _design.Choices[combo.SelectedIndex - 1].Name;
                // Defer the rebuild: it replaces this combo while its own event is still running.
                Dispatcher.BeginInvoke(new Action(() => Refresh(false)));
            };
            return combo;
        }

        private void Done()
        {
            // ApplyNames calls Refresh(true), which resets _namesText from the design, so the
            // typed texts are saved first and each is restored before its factor is applied.
            var typed = new List<string>(_namesText);
            for (int i = 0; i < _draft.Factors.Count; i++)
            {
                if (i < typed.Count && i < _namesText.Count) _namesText[i] = typed[i];
                ApplyNames(i);
            }
            // A copy is stored so the caller's Result shares no lists with the dialog's working
            // draft.
            Result = Copy(_draft);
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Level names are copied into a new list so that edits to one draft never change another.
        /// </summary>
        private static RepeatedMeasuresFactor CopyFactor(RepeatedMeasuresFactor f)
        {
            return new RepeatedMeasuresFactor
            {
                Name = f.Name,
                Levels = f.Levels,
                LevelNames = new List<string>(f.LevelNames)
            };
        }

        /// <summary>
        /// Deep copy: each factor via CopyFactor and a new cell list.
        /// </summary>
        private static RepeatedMeasuresDraft Copy(RepeatedMeasuresDraft d)
        {
            return new RepeatedMeasuresDraft
            {
                Factors = d.Factors.Select(CopyFactor).ToList(),
                Cells = new List<string>(d.Cells)
            };
        }

        private void OnAddFactor(object sender, RoutedEventArgs e) => AddFactor();

        private void OnFillByPosition(object sender, RoutedEventArgs e)
        {
            // The dataset computes the whole cell list; Refresh then passes it through the design
            // before showing it.
            _draft.Cells = _ds.RepeatedMeasuresFillCells(_draft);
            Refresh(false);
        }

        private void OnClearCells(object sender, RoutedEventArgs e)
        {
            // Keeps the number of cells and empties each one, which the pickers show as None.
            _draft.Cells = _draft.Cells.Select(_ => "").ToList();
            Refresh(false);
        }

        private void OnMatchNames(object sender, RoutedEventArgs e)
        {
            // Like Fill by Position, the dataset supplies the cell list and Refresh redraws from
            // the resulting design.
            _draft.Cells = _ds.RepeatedMeasuresMatchCells(_draft);
            Refresh(false);
        }
    }
}
