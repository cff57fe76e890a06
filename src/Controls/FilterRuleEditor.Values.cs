using StratumWin.Native;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static StratumWin.Panels.OrganizePanel;

namespace StratumWin.Controls;

internal sealed partial class FilterRuleEditor
{
    /// <summary>A fresh rule on <paramref name="column"/>, with the operator and values the engine
    /// starts such a column on.</summary>
    public OrgFilter NewRule(string column)
    {
        var fresh = _ds.NewFilterRule(_allColumns.IndexOf(column));
        var rule = new OrgFilter { id = Guid.NewGuid().ToString(), column = column };
        if (fresh is null) return rule;
        rule.op = fresh.Op;
        rule.inverted = fresh.Inverted;
        rule.nums = fresh.Nums ?? new List<double>();
        rule.values = fresh.Values ?? new List<string>();
        return rule;
    }

    /// <summary>The editors under a value rule: the numbers its operator reads (with the factor
    /// hint where it has one), the text of a text rule, or the column's values for a value-list
    /// rule; null when the operator reads nothing.</summary>
    private UIElement ValueEditor(OrgFilter f, FilterOperatorChoice verb)
    {
        if (verb == null) return null;
        if (verb.Nums > 0)
        {
            if (!string.IsNullOrEmpty(verb.FactorHint)) return FactorRow(f, verb.FactorHint);
            if (verb.Nums == 1) return NumRow(Loc.T("Value"), f, 0);
            var range = new StackPanel();
            range.Children.Add(NumRow(Loc.T("From"), f, 0));
            range.Children.Add(NumRow(Loc.T("To"), f, 1));
            return range;
        }
        switch (f.op)
        {
            case "in":
                return ValueList(f);
            case "text":
            case "regex":
                return TextEditor(f);
            default:
                return null;
        }
    }

    /// <summary>The text a text rule matches, with its Match case switch.</summary>
    private UIElement TextEditor(OrgFilter f)
    {
        var stack = new StackPanel();
        var tb = new TextBox { Text = f.text ?? "", Margin = new Thickness(0, 0, 0, 3) };
        tb.TextChanged += (_, _) => { if (!_loading()) f.text = tb.Text; };
        CommitWhenDone(tb);
        stack.Children.Add(tb);
        var matchCase = new CheckBox { Content = Loc.T("Match case"), IsChecked = f.caseSensitive };
        matchCase.Checked += (_, _) => { if (_loading()) return; f.caseSensitive = true; _commit(); };
        matchCase.Unchecked += (_, _) => { if (_loading()) return; f.caseSensitive = false; _commit(); };
        stack.Children.Add(matchCase);
        return stack;
    }

    /// <summary>The column's values, each ticked while the rule lists it.</summary>
    private UIElement ValueList(OrgFilter f)
    {
        f.values ??= new List<string>();
        var list = new StackPanel();
        foreach (var value in _ds.ColumnDistinctValues(_allColumns.IndexOf(f.column)))
        {
            var box = new CheckBox { Content = value, IsChecked = f.values.Contains(value), Margin = new Thickness(0, 1, 0, 1) };
            box.Checked += (_, _) => { if (_loading() || f.values.Contains(value)) return; f.values.Add(value); _commit(); };
            box.Unchecked += (_, _) => { if (_loading()) return; f.values.Remove(value); _commit(); };
            list.Children.Add(box);
        }
        return new ScrollViewer
        {
            Content = list,
            MaxHeight = 160,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
    }
}
