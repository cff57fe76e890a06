/*
 * Lets the user pick a row colour: each swatch click, or Enter with valid hex, in the chooser goes
 * through Choose, which records the colour and repaints the preview. Save closes the dialog with a
 * true result, and the caller then reads Chosen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StratumWin.Controls;

// Picks a custom row colour, with a live preview of the chosen colour.
public sealed class CustomRowColorDialog : Window
{
    private Color _chosen;
    private readonly Border preview;

    /// <summary>The colour Save confirmed.</summary>
    public Color Chosen => _chosen;

    /// <summary>Starts on <paramref name="initial"/>.</summary>
    public CustomRowColorDialog(Color initial)
    {
        DataDialogUi.Dress(this, "Custom Row Color", 300);
        preview = new Border { Height = 28, Margin = new Thickness(0, 0, 0, 8), CornerRadius = new CornerRadius(4),
            BorderBrush = DataDialogUi.Gray, BorderThickness = new Thickness(1) };
        // This runs only after preview is built, because Choose paints it; it shows the initial
        // colour before any pick.
        Choose(initial);
        var body = DataDialogUi.Body();
        body.Children.Add(DataDialogUi.Header("Custom Row Color"));
        body.Children.Add(preview);
        body.Children.Add(ColorChooser.Build(Choose));
        body.Children.Add(DataDialogUi.Buttons(this, "Save", Save, out _));
        Content = body;
    }

    private void Choose(Color c)
    {
        _chosen = c;
        preview.Background = new SolidColorBrush(c);
    }

    private void Save()
    {
        DialogResult = true;
    }
}
