using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;

namespace StratumWin.Controls
{
    public sealed partial class MergeDataDialog
    {
        /// <summary>Joins <paramref name="left"/> with another table of its document; a
        /// <paramref name="preset"/> fills the choices in again, and a <paramref name="place"/>
        /// receives the result instead of the window holding the table.</summary>
        public MergeDataDialog(Dataset left, Preset? preset, Document? place)
        {
            _left = left;
            _place = place;
            _ops = left.MergeOperations();
            DataDialogUi.Dress(this, "Merge Data", 560);
            foreach (var t in (place ?? left.Owner)?.AllTables() ?? [])
                if (t.Handle != left.Handle) _others.Add(t);
            _other = new ComboBox();
            foreach (var t in _others) _other.Items.Add(new ComboBoxItem { Content = t.Name, Tag = t });
            _leftKey = new ComboBox();
            foreach (var n in left.ColumnNames) _leftKey.Items.Add(n);
            _rightKey = new ComboBox();
            _detail = DataDialogUi.Readout("");
            _addNewRows = new CheckBox { Content = Loc.T("Add rows whose key is only in the right table"), Margin = new Thickness(0, 6, 0, 0) };
            _scopeNote = DataDialogUi.Readout("");
            _scopeNote.Foreground = DataDialogUi.Orange;
            if (preset != null)
            {
                int op = _ops.Select(o => o.Key).ToList().IndexOf(preset.Operation);
                if (op >= 0) _operationIndex = op;
                _addNewRows.IsChecked = preset.AddNewRows;
            }

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Merge Data"));
            body.Children.Add(BuildForm());
            body.Children.Add(_detail);
            body.Children.Add(_addNewRows);
            body.Children.Add(_scopeNote);
            body.Children.Add(DataDialogUi.Buttons(this, "Join", Apply, out var primary));
            _primary = primary;
            Content = body;

            if (_other.Items.Count > 0)
                _other.SelectedItem = _other.Items.OfType<ComboBoxItem>().FirstOrDefault(i => i.Tag is Dataset d && d.TableKey == preset?.OtherKey)
                                      ?? _other.Items[0];
            SeedKeys();
            if (preset?.LeftKey is { Length: > 0 } lk && left.ColumnNames.Contains(lk)) _leftKey.SelectedItem = lk;
            if (preset?.RightKey is { Length: > 0 } rk && _rightKey.Items.Contains(rk)) _rightKey.SelectedItem = rk;
            _other.SelectionChanged += (_, _) => { SeedKeys(); Refresh(); };
            _leftKey.SelectionChanged += (_, _) => Refresh();
            _rightKey.SelectionChanged += (_, _) => Refresh();
            Refresh();
        }
    }

    public sealed partial class SplitColumnsDialog
    {
        /// <summary>The columns to split (checked from <paramref name="columns"/>, else from
        /// <paramref name="seed"/>), the pivot columns and whether the originals are deleted.</summary>
        private SplitColumnsDialog(Dataset ds, IReadOnlyList<int> seed, IReadOnlyList<int>? columns, IReadOnlyList<int>? pivots, bool deleteOriginals)
        {
            _ds = ds;
            DataDialogUi.Dress(this, "Split Columns", 520);
            _params = new ColumnCheckList(ds, _ => true, columns ?? seed, 200);
            _pivots = new ColumnCheckList(ds, _ => true, pivots, 200);
            _delete = new CheckBox { Content = Loc.T("Delete the original columns"), IsChecked = deleteOriginals, Margin = new Thickness(0, 8, 0, 0) };
            _refusal = DataDialogUi.Readout("");
            _refusal.Foreground = DataDialogUi.Orange;
            var lists = new Grid();
            lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            lists.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            lists.Children.Add(Titled("Columns to split", _params, 0));
            lists.Children.Add(Titled("Split by", _pivots, 2));

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Split Columns"));
            body.Children.Add(lists);
            body.Children.Add(_delete);
            body.Children.Add(_refusal);
            body.Children.Add(DataDialogUi.Buttons(this, "Split", Apply, out var split));
            _split = split;
            Content = body;
            DataDialogUi.OnChecks(body, Check);
            Check();
        }

        private static UIElement Titled(string title, UIElement content, int col)
        {
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = Loc.T(title), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 4) });
            panel.Children.Add(content);
            Grid.SetColumn(panel, col);
            return panel;
        }

        /// <summary>Split needs a column and a pivot and the engine's consent; its refusal is shown.</summary>
        private void Check()
        {
            if (!_params.Any || !_pivots.Any) { ShowRefusal(null); _split.IsEnabled = false; return; }
            var (ok, message) = _ds.SplitColumnsCheck(Request());
            ShowRefusal(ok ? null : message);
            _split.IsEnabled = ok;
        }
    }

    public sealed partial class StackColumnsDialog
    {
        /// <summary>The columns to stack (with <paramref name="seed"/> checked), the names of the
        /// value, descriptor and output, and the missing and other-column options.</summary>
        private StackColumnsDialog(Dataset ds, IReadOnlyList<int> seed)
        {
            _ds = ds;
            DataDialogUi.Dress(this, "Stack Columns", 440);
            var defaults = new StackColumnsRequest();
            _cols = new ColumnCheckList(ds, _ => true, seed, 200);
            _output = new TextBox { Width = 220 };
            _value = new TextBox { Width = 220, Text = defaults.ValueName };
            _descriptor = new TextBox { Width = 220, Text = defaults.DescriptorName };
            _eliminate = new CheckBox { Content = Loc.T("Leave out rows whose value is missing"), Margin = new Thickness(0, 8, 0, 0) };
            _dropOthers = new CheckBox { Content = Loc.T("Leave out the other columns"), Margin = new Thickness(0, 4, 0, 0) };
            _runFollowUp = new CheckBox { IsChecked = true, Margin = new Thickness(0, 8, 0, 0), Visibility = Visibility.Collapsed };

            var body = DataDialogUi.Body();
            body.Children.Add(DataDialogUi.Header("Stack Columns"));
            body.Children.Add(_cols);
            body.Children.Add(Row("Value column:", _value));
            body.Children.Add(Row("Descriptor column:", _descriptor));
            body.Children.Add(Row("New table name:", _output));
            body.Children.Add(_eliminate);
            body.Children.Add(_dropOthers);
            body.Children.Add(_runFollowUp);
            body.Children.Add(DataDialogUi.Buttons(this, "Stack", Apply, out var stack));
            _stack = stack;
            Content = body;
            DataDialogUi.OnChecks(_cols, Refresh);
            Refresh();
        }

        private static UIElement Row(string label, UIElement field)
        {
            var row = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
            var l = new TextBlock { Text = Loc.T(label), Width = 130, VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(l, Dock.Left);
            row.Children.Add(l);
            row.Children.Add(field);
            return row;
        }
    }
}
