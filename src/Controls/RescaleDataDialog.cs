/*
 * Multiplies or divides the checked columns' values by a power of ten chosen with the minus and
 * plus buttons. Only columns that the dataset reports as accepting a rescale are offered. The
 * exponent runs from -15 to 15 and skips 0. After each step, UpdateExp refreshes the exponent
 * label and the description of the factor. Apply passes 10 raised to the exponent to the dataset.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Rescales the selected columns by a power of 10.
/// </summary>
public sealed class RescaleDataDialog : Window
{
    private readonly Dataset _ds;
    private readonly ColumnCheckList _list;
    private int _exponent;
    private readonly TextBlock _expLabel;
    private readonly TextBlock _desc;
    private Button? _apply;

    /// <summary>Offers the columns that take a rescale, with <paramref name="seed"/> checked.</summary>
    public RescaleDataDialog(Dataset ds, IEnumerable<int> seed)
    {
        _ds = ds;
        DataDialogUi.Dress(this, "Rescale Data", 380);
        _list = new ColumnCheckList(ds, ds.ColumnAcceptsRescale, seed);
        // Starting at 1 means the dialog opens on multiplying by 10.
        _exponent = 1;
        _expLabel = new TextBlock { MinWidth = 28, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        _desc = DataDialogUi.Readout("");
        var down = new Button { Content = "\u2212", Width = 24 };
        var up = new Button { Content = "+", Width = 24 };
        down.Click += (_, _) => Step(-1);
        up.Click += (_, _) => Step(1);
        var stepRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 8, 0, 4) };
        stepRow.Children.Add(StratumControlBar.FormLabel(Loc.T("Power of 10:")));
        stepRow.Children.Add(down);
        stepRow.Children.Add(_expLabel);
        stepRow.Children.Add(up);
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Rescale Data"));
        body.Children.Add(_list);
        body.Children.Add(stepRow);
        body.Children.Add(_desc);
        body.Children.Add(DataDialogUi.Buttons(this, "Rescale", Apply, out var apply));
        _apply = apply;
        Content = body;
        // Rescale stays enabled only while at least one column is checked.
        DataDialogUi.OnChecks(_list, () => _apply.IsEnabled = _list.Any);
        _apply.IsEnabled = _list.Any;
        UpdateExp();
    }

    private void Step(int delta)
    {
        // The clamp to ±15 happens before the zero skip. From 1, a -1 step gives 0, which becomes
        // -1. From 15, +1 stays at 15.
        var v = Math.Clamp(_exponent + delta, -15, 15);
        if (v == 0) v = delta > 0 ? 1 : -1;   // skip 0 — rescaling by 1 is a no-op
        _exponent = v;
        UpdateExp();
    }

    private void UpdateExp()
    {
        _expLabel.Text = _exponent.ToString();
        // The magnitude comes from the absolute exponent, so -3 and 3 both show 1,000 in the
        // current culture's format; only the wording changes.
        var mag = Math.Pow(10d, Math.Abs(_exponent)).ToString("#,##0.######", CultureInfo.CurrentCulture);
        _desc.Text = _exponent < 0 ? Loc.Fill("Divides each value by %@.", mag) : Loc.Fill("Multiplies each value by %@.", mag);
    }

    private void Apply()
    {
        if (!_list.Any) return;
        // A negative exponent yields a factor below 1; for example, -2 passes 0.01.
        _ds.Rescale(_list.Selected, Math.Pow(10d, _exponent));
        DialogResult = true;
    }
}
