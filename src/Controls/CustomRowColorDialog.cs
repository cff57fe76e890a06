using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StratumWin.Controls;

// Picks a custom row colour, with a live preview of the chosen colour.
public sealed class CustomRowColorDialog : Window
{
    private Color _chosen;
    private readonly Border preview;

    private void Choose(Color c)
    {
        // The field and the preview are set together so the preview always shows what Save will
        // return.
        _chosen = c;
        preview.Background = new SolidColorBrush(c);
    }

    private void Save()
    {
        DialogResult = true;
    }
}
