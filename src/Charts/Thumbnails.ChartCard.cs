using System.Windows;
using System.Windows.Media;

namespace StratumWin.Charts;

// The thumbnail of a chart card by its id alone, drawn from the window that holds it open.
public static partial class Thumbnails
{
    /// <summary>
    /// The thumbnail of a chart card open in a window: drawn from that window's table, with the
    /// panes its licence entitles. Null when no open window holds the card.
    /// </summary>
    public static ImageSource RenderChartCard(string analysisId, int w = 480, int h = 480)
    {
        foreach (var window in Application.Current?.Windows.OfType<MainWindow>() ?? [])
        {
            if (window.CurrentDataset is not { } ds) continue;
            var row = ds.Analyses().FirstOrDefault(a => a.Id == analysisId);
            if (row != null) return Render(ds, Model.Analyses.ByName(row.Mode)?.Key, analysisId, window.PaneEntitled, w, h);
        }
        return null;
    }
}
