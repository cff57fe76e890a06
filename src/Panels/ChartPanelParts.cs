using System;
using System.Collections.Generic;
using StratumWin.Charts;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>
/// Pieces the distribution chart panels share: the gallery picker that also offers "each
/// parameter", and the plot a single chart's notes sit on.
/// </summary>
internal static class ChartPanelParts
{
    /// <summary>
    /// The Gallery picker on <paramref name="bar"/>: the gallery columns plus, while several
    /// parameters are picked, an "Each Parameter" entry that stands for the parameter gallery flag.
    /// The picker edits a proxy set; committing writes the columns back to <paramref name="gallery"/>
    /// and the entry to the flag. The handle's Refresh reloads the proxy.
    /// </summary>
    public static ColumnPickerHandle AddGalleryPicker(this StratumControlBar bar, IReadOnlyList<string> columns,
        ISet<string> gallery, Func<bool> offersParameters, Func<bool> paramGallery, Action<bool> setParamGallery,
        Action onCommitted, Func<ISet<string>>? excluded)
    {
        const string token = StratumControlBar.ParameterGalleryToken;
        var proxy = new HashSet<string>();
        void LoadProxy()
        {
            proxy.Clear();
            proxy.UnionWith(ChartPanelRules.GalleryProxy(gallery, token, offersParameters(), paramGallery()));
        }
        LoadProxy();
        var items = new List<string> { token };
        items.AddRange(columns);
        var inner = StratumControlBar.ColumnPicker("Gallery", items, proxy, () =>
            {
                var (picked, flag) = ChartPanelRules.CommitGalleryProxy(proxy, token, offersParameters());
                if (flag is { } on) setParamGallery(on);
                gallery.Clear();
                gallery.UnionWith(picked);
                onCommitted();
            },
            excluded: () =>
            {
                var set = new HashSet<string>(excluded?.Invoke() ?? new HashSet<string>());
                if (!offersParameters()) set.Add(token);
                return set;
            },
            columnLabelResolver: name => name == token
                ? Loc.T("Each Parameter") : bar.ColumnLabelResolver?.Invoke(name) ?? name,
            columnTypeResolver: bar.ColumnTypeResolver, columnLevelResolver: bar.ColumnLevelResolver,
            columnMarkerResolver: bar.ColumnMarkerResolver, pill: true);
        bar.AddContent(inner.Button);
        return new ColumnPickerHandle(inner.Button, () => { LoadProxy(); inner.Refresh(); });
    }

    /// <summary>The plot of the chart <paramref name="chart"/> draws at its present size: the
    /// clip of its display list, or the whole chart when the list clips nothing. Null before
    /// layout or without a builder.</summary>
    public static (double x0, double y0, double w, double h)? PlotOf(DisplayListChartView chart)
    {
        double w = chart.ActualWidth, h = chart.ActualHeight;
        if (w <= 0 || h <= 0 || chart.Builder is not { } build) return null;
        return (build(w, h) is { } ops ? DisplayListGeometry.Plot(ops) : null) ?? (0, 0, w, h);
    }
}
