using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Renaming a column in place: an <see cref="OwnedPopup"/> anchored under the clicked header's name text,
/// holding a text field on the current name and an error line under it. Enter commits when the name is
/// accepted, Esc closes; so does focus loss. A rejected name keeps the popup open and says why; typing
/// hides the message again.
/// </summary>
internal sealed class ColumnRenamePopup
{
    private readonly OwnedPopup _popup;
    private readonly TextBox _field;
    private readonly TextBlock _error;

    private ColumnRenamePopup(Dataset ds, int col, UIElement anchor, Action renamed)
    {
        string current = ds.ColumnNames[col];
        var title = new TextBlock { Text = Loc.T("Rename Column"), FontWeight = FontWeights.SemiBold, FontSize = 12 * StratumTheme.InterfaceScale };
        _field = new TextBox { Text = current, Margin = new Thickness(0, 8, 0, 0) };
        _error = new TextBlock { Foreground = Brushes.Red, FontSize = 11 * StratumTheme.InterfaceScale, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(0, 4, 0, 0), Visibility = Visibility.Collapsed };
        var panel = new StackPanel { Width = 212, Margin = new Thickness(14, 12, 14, 12) };
        panel.Children.Add(title);
        panel.Children.Add(_field);
        panel.Children.Add(_error);
        _popup = new OwnedPopup
        {
            PlacementTarget = anchor,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            StaysOpen = false,
            AllowsTransparency = true,
            Child = new Border { Background = Brushes.White, BorderBrush = new SolidColorBrush(Color.FromRgb(0xD1, 0xD1, 0xD6)), BorderThickness = new Thickness(1), Child = panel },
        };
        // Focus waits for the Input priority so it lands after the popup's window exists; focusing
        // the field inside Opened itself could be lost before the popup can take keyboard focus.
        _popup.Opened += (_, _) => _field.Dispatcher.BeginInvoke(() => { _field.Focus(); _field.SelectAll(); }, DispatcherPriority.Input);
        _field.TextChanged += (_, _) => _error.Visibility = Visibility.Collapsed;
        _field.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                string name = _field.Text.Trim();
                // The trimmed text is compared, so padding the current name with spaces also just
                // dismisses without calling Commit.
                if (name == current) { _popup.IsOpen = false; return; }                 // Enter on the current name: just dismiss
                // A non-null result is the reason the name was refused; null means the dataset
                // already holds the new name.
                string? err = ColumnRename.Commit(ds, col, name);
                if (err != null)
                {
                    _error.Text = err;
                    _error.Visibility = Visibility.Visible;
                    SystemSounds.Beep.Play();                                           // not committable: stay open, say why
                    // Refocusing and selecting all lets the next keystroke replace the rejected
                    // name, and that keystroke's TextChanged hides the message.
                    _field.Focus();
                    _field.SelectAll();
                    return;
                }
                // Closing comes before the callback, so renamed never runs while the popup is
                // still open.
                _popup.IsOpen = false;
                renamed();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                _popup.IsOpen = false;
            }
        };
    }

    /// <summary>Shows the rename for column <b>col</b>, anchored at <b>anchor</b> (the header's
    /// name text); <b>renamed</b> runs after a rename. Ignores a column the table doesn't have.</summary>
    public static void Show(Dataset ds, int col, UIElement anchor, Action renamed)
    {
        // An out-of-range column would fail at ColumnNames[col], so no popup is built for it.
        if (col < 0 || col >= ds.ColumnCount) return;
        // Nothing keeps a reference to the instance; the popup's handlers keep it alive while it
        // is open.
        new ColumnRenamePopup(ds, col, anchor, renamed)._popup.IsOpen = true;
    }

}
