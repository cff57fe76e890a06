/*
 * Turns a dataset's analyses into thumbnail PNGs and report sheets. The scatter, bubble and QQ
 * renderers first try a gallery image through GalleryOrNull and otherwise replay one whole-plot
 * display list into a PNG. A montage asks the engine for pane rectangles, renders each pane's card
 * at that pane's size, and pastes the decoded bitmaps onto one white surface. ReportContentFor
 * maps a mode key to the engine call that yields its report and gathers titled tables through
 * AddTable, AddSections, AddReport and AddBundle. Report and DrawProcessCapability stack section
 * titles and tables down the card, moving a y cursor until the height is used up.
 */
using System.Text.Json;
using SkiaSharp;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Charts;

// The scatter-family and montage renderers, the report thumbnails and the column helpers.
public static partial class Thumbnails
{
    /// <summary>
    /// TablePad is the left inset of tables and titles, and half of it is the space above a title.
    /// Titles are one point larger than TableFontSize, and SectionGap is added below each table.
    /// </summary>
    private const float TablePad = 8, TableFontSize = 11, SectionGap = 6;

    /// <summary>
    /// Null when the scatter has no saved configuration. When GalleryOrNull gives an image, each
    /// cell is drawn from ScatterDisplayList with that cell's gallery key at GalleryCell. Otherwise
    /// the plot is drawn whole at cellMode.
    /// </summary>
    private static byte[] Scatter(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetScatter(id);
        if (cfg == null) return null;
        var scatterPng = GalleryOrNull(ds, id, w, h, cellMode, ds.ScatterGalleryKeys(id),
            (key, cw, ch) => ds.ScatterDisplayList(cw, ch, id, key, "", GalleryCell),
            () => ds.ScatterGalleryLegend(id, cfg.GroupsCsv));
        if (scatterPng != null) return scatterPng;
        return OpsToPng(ds.ScatterDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Follows the same gallery-then-whole-plot order as Scatter, but gives no thumbnail unless
    /// both the X and Y columns are set.
    /// </summary>
    private static byte[] Bubble(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        var cfg = ds.GetBubble(id);
        // A bubble needs both axes.
        if (cfg == null || cfg.XCol < 0 || cfg.YCol < 0) return null;
        var bubblePng = GalleryOrNull(ds, id, w, h, cellMode, ds.BubbleGalleryKeys(id),
            (key, cw, ch) => ds.BubbleDisplayList(cw, ch, id, key, "", GalleryCell),
            () => ds.BubbleGalleryLegend(id));
        if (bubblePng != null) return bubblePng;
        return OpsToPng(ds.BubbleDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// Follows the same gallery-then-whole-plot order as Scatter, and only needs the QQ
    /// configuration to exist.
    /// </summary>
    private static byte[] QQ(Dataset ds, string id, int w, int h, int cellMode = PreviewCell)
    {
        if (ds.GetQQ(id) == null) return null;
        var qqPng = GalleryOrNull(ds, id, w, h, cellMode, ds.QQGalleryKeys(id),
            (key, cw, ch) => ds.QQDisplayList(cw, ch, id, key, "", GalleryCell),
            () => ds.QQGalleryLegend(id));
        if (qqPng != null) return qqPng;
        return OpsToPng(ds.QQDisplayList(w, h, id, "", "", cellMode), w, h);
    }

    /// <summary>
    /// A montage page: each pane's card drawn into its rectangle (a table pane as its table), a
    /// pane the licence does not entitle as an empty sketch, and the empty slots sketched.
    /// </summary>
    private static byte[] Montage(Dataset ds, string id, int w, int h, int cellMode,
        Func<string, bool> paneEntitled)
    {
        // The layout is asked for at origin (0, 0) and the full size, so pane and slot coordinates
        // are pixels of this bitmap. An empty layout gives null.
        var layout = MontageApi.Layout(ds.Handle, id, 0, 0, w, h);
        if (layout.IsEmpty) return null;
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        var c = surface.Canvas;
        c.Clear(SKColors.White);
        foreach (var pane in layout.Panes)
        {
            // Pane sizes are truncated to whole pixels, and a pane that ends up zero or negative
            // in either size is skipped.
            int pw = (int)pane.Width, ph = (int)pane.Height;
            if (pw <= 0 || ph <= 0) continue;
            // With no entitlement check every pane is drawn. A refused pane is sketched like an
            // empty slot in its own rectangle.
            if (paneEntitled != null && !paneEntitled(pane.Card))
            {
                DrawSlotSketch(c, new MontageSlot(pane.Pane, pane.X, pane.Y, pane.Width, pane.Height));
                continue;
            }
            // Table panes are drawn as report tables. Other cards are rendered through RenderPng
            // with the mode found from the card's mode name, and the same entitlement check is
            // passed on.
            byte[] png = MontageApi.IsTablePane(ds.Handle, pane.Card)
                ? Report(MontageApi.Table(ds.Handle, pane.Card), pw, ph)
                : RenderPng(ds, Model.Analyses.ByName(MontageApi.CardMode(ds.Handle, pane.Card))?.Key, pane.Card, pw, ph, cellMode,
                    paneEntitled: paneEntitled);
            // A pane that yields no PNG, or an empty one, is left white.
            if (png is not { Length: > 0 }) continue;
            using var bitmap = SKBitmap.Decode(png);
            // The bitmap is drawn unscaled at the pane's corner, because it was rendered at the
            // pane's width and height.
            if (bitmap != null) c.DrawBitmap(bitmap, (float)pane.X, (float)pane.Y);
        }
        // Empty slots are sketched after every pane has been drawn.
        foreach (var slot in layout.Slots) DrawSlotSketch(c, slot);
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    /// <summary>
    /// A report card's sections as its panel would show them, from the saved configuration or
    /// the defaults. <paramref name="card"/> asks the engine for the card's form of the report
    /// where it has one.
    /// </summary>
    private static ReportContent ReportContentFor(Dataset ds, string modeKey, string analysisId, bool card)
    {
        // The heading is set for every mode. A mode key that none of the cases match gives content
        // with only the heading.
        var content = new ReportContent { Heading = ds.ReportHeading(analysisId) };
        switch (modeKey)
        {
            // These four modes share one route: a bundle that carries either sections or a single
            // table.
            case "differences" or "modelComparison" or "manova" or "twoSample":
                AddBundle(content, ReportBundleFor(ds, modeKey, analysisId));
                break;
            case "contingencyTable":
                AddBundle(content, DefaultContingency(ds, analysisId));
                break;
            // These modes give one untitled table, added only when it is not null.
            case "summary" or "correlation" or "clusterCenters":
                AddTable(content, "", ReportTableFor(ds, modeKey, analysisId));
                break;
            case "frequencies":
                AddReport(content, DefaultFrequencies(ds, analysisId));
                break;
            case "correspondence":
                AddReport(content, DefaultCorrespondence(ds, analysisId));
                break;
            case "anova2":
                AddReport(content, DefaultAnova2Report(ds, analysisId));
                break;
            case "anova":
                AddReport(content, DefaultAnova(ds, analysisId));
                break;
            case "pca":
                // The saved parameter names are turned into column indices among the PCA columns
                // before the sections are requested.
                var pca = ds.PCAConfig(analysisId);
                AddReport(content, ds.PCASections(NamesToCsv(pca.Params, ds.PCAColumns()), pca.Standardise,
                    pca.HighlightLoadings, pca.LoadingScale, pca.Retain));
                break;
            case "missingData":
                AddReport(content, ds.MissingDataSections(
                    NamesToCsv(ds.MissingDataConfig(analysisId).Variables, ds.MissingDataColumns())));
                break;
            case "reliability":
                // Banner and sections are set only when the engine returns a reliability report.
                if (ds.ReliabilitySections(analysisId) is { } reliability)
                {
                    content.Banner = reliability.Banner;
                    AddSections(content, reliability.Sections);
                }
                break;
            case "results":
                if (ds.Results(analysisId) is { } results) AddSections(content, results.Sections);
                break;
            case "repeatedMeasures":
                if (ds.RepeatedMeasuresReport(analysisId) is { } repeated)
                {
                    content.Banner = repeated.Banner;
                    AddSections(content, repeated.Sections);
                }
                break;
            case "regression":
                // The card flag reaches only this case; the other modes ignore it.
                if (DefaultRegression(ds, analysisId, card) is { } regression)
                {
                    content.Banner = regression.Banner;
                    // Each regression section becomes its own titled table, in the order the
                    // report gives them.
                    foreach (var s in regression.Sections) AddTable(content, s.Label, s.Table);
                }
                break;
        }
        return content;
    }

    private static void AddTable(ReportContent content, string title, ReportTable table)
    {
        // Null tables are dropped. A null title becomes empty, and DrawSectionTitle then draws
        // nothing for it.
        if (table != null) content.Sections.Add((title ?? "", table));
    }

    private static void AddSections(ReportContent content, IEnumerable<AnovaSection> sections)
    {
        // Null sections add nothing.
        foreach (var s in sections ?? []) AddTable(content, s.Label, s.Table);
    }

    private static void AddReport(ReportContent content, AnovaReport report)
    {
        // A null report leaves the content unchanged, including any banner.
        if (report == null) return;
        content.Banner = report.Banner;
        AddSections(content, report.Sections);
    }

    // A bundle with sections shows them; otherwise its one table.
    private static void AddBundle(ReportContent content, ReportBundle bundle)
    {
        if (bundle == null) return;
        content.Banner = bundle.Banner;
        // Sections win over the single table. A bundle whose section list is null or empty falls
        // back to its table.
        if (bundle.Sections is { Count: > 0 } sections) AddSections(content, sections);
        else AddTable(content, "", bundle.Table);
    }

    private static AnovaReport DefaultAnova(Dataset ds, string analysisId = "")
    {
        var num = ds.NumericColumns();
        var disc = ds.DiscreteColumns();
        // The saved configuration is used only when an id is given and the dataset finds one;
        // otherwise the ANOVA defaults are used.
        var d = (analysisId.Length > 0 ? ds.AnovaConfig(analysisId) : null) ?? ds.AnovaDefaults();
        // Responses and covariates are matched against the numeric columns and subgroups against
        // the discrete columns. An empty by-variable becomes -1, and effect sizes are passed as a
        // comma list.
        return ds.AnovaSections(NamesToCsv(d.Responses, num), NamesToCsv(d.SubGroups, disc),
            d.ByVariable.Length > 0 ? ds.ColumnIndex(d.ByVariable) : -1, d.MinGroupSize, d.Robust, d.Transposed,
            string.Join(",", d.EffectSizes), d.ShowMeans, d.ShowLevene, d.LeveneCenter, d.ShowTukey,
            d.ShowWelch, d.ShowGamesHowell, d.ShowDunn, d.PostHocConfidence, NamesToCsv(d.Covariates, num),
            d.LsMeansAdjustment);
    }

    // The saved model; no report until a response is chosen.
    private static RegressionReport DefaultRegression(Dataset ds, string analysisId, bool card)
    {
        var d = ds.GetRegression(analysisId);
        // Formulas and references go to the engine as JSON, using the dataset's serializer
        // options.
        if (d == null || d.ResponseIdx < 0) return null;
        return ds.Regression(d.ResponseIdx, string.Join(",", d.Numeric), string.Join(",", d.Categorical),
            JsonSerializer.Serialize(d.Formulas, Dataset.JsonOpts), d.Intercept, d.Operation, d.Criterion,
            d.SubsetCap, d.CiAlpha, JsonSerializer.Serialize(d.References, Dataset.JsonOpts), card: card);
    }

    // The saved Summary query, or the defaults.
    private static ReportTable DefaultSummary(Dataset ds, string analysisId = "")
    {
        // Every column is listed with its position, so parameters and subgroups may name any
        // column. An empty weight name becomes -1.
        var d = (analysisId.Length > 0 ? ds.SummaryConfig(analysisId) : null) ?? ds.SummaryDefaults();
        var all = ds.ColumnNames.Select((name, index) => (name, index)).ToList();
        return ds.Summary(new SummaryQuery(NamesToCsv(d.Params, all), NamesToCsv(d.Subgroups, all),
            SummaryPick.ToJson(d.Picks), d.FormatParamRow, d.FormatSubgroupRow, d.FormatStatCol,
            d.Weight.Length > 0 ? ds.ColumnIndex(d.Weight) : -1));
    }

    // The saved Correlations setup, or the defaults; no columns means every Parameter column.
    private static ReportTable DefaultCorrelation(Dataset ds, string analysisId = "")
    {
        // Method, correction and cell options are passed through unchanged; only the column names
        // are turned into indices.
        var d = (analysisId.Length > 0 ? ds.CorrelationConfig(analysisId) : null) ?? ds.CorrelationDefaults();
        return ds.Correlation(d.Method, d.HighlightP, d.Correction, d.CellContents, d.Deletion,
            NamesToCsv(d.Columns, ds.CorrelationColumns()));
    }

    /// <summary>The column indices of the <paramref name="names"/> found among
    /// <paramref name="columns"/>, as CSV in the columns' order; names not found are left out.</summary>
    private static string NamesToCsv(IEnumerable<string> names, List<(string Name, int Index)> columns)
    {
        // Output follows the order of the columns, not the names. For names {"b","a"} and columns
        // [(a,0),(b,1),(c,2)] the result is "0,1". A null name list gives an empty string.
        var wanted = new HashSet<string>(names ?? []);
        return string.Join(",", columns.Where(c => wanted.Contains(c.Name)).Select(c => c.Index));
    }

    /// <summary>One column's index among <paramref name="columns"/>; -1 when the name is empty
    /// or not among them.</summary>
    private static int NamesToCsv(string name, List<(string Name, int Index)> columns)
    {
        // The first column with a matching name wins.
        foreach (var c in columns)
            if (c.Name == name) return c.Index;
        return -1;
    }

    /// <summary>The column indices of the <paramref name="names"/> found among
    /// <paramref name="columns"/>, as CSV in the order the names were picked.</summary>
    private static string IndicesInPickOrder(IEnumerable<string> names, List<(string Name, int Index)> columns)
    {
        // For names ["b","a"] and columns [(a,0),(b,1)] the result is "1,0". A repeated name is
        // added once for each time it appears, and only the first matching column counts.
        var indices = new List<int>();
        foreach (var name in names ?? [])
            foreach (var c in columns)
                if (c.Name == name) { indices.Add(c.Index); break; }
        return string.Join(",", indices);
    }

    /// <summary>
    /// Draws as many rows of <paramref name="rt"/> as fit from <paramref name="y"/> down to
    /// <paramref name="h"/>, shrunk to the width <paramref name="w"/>; returns where it ends.
    /// </summary>
    private static float DrawTable(SKCanvas c, ReportTable rt, float y, int w, int h)
    {
        // A null or rowless table draws nothing and leaves the cursor where it was.
        if (rt == null || rt.Rows == 0) return y;
        var layout = ReportTableSkiaRenderer.Measure(rt, TableFontSize);
        // The scale fits the table's natural width into the card minus the padding on both sides.
        // The room is then counted in unscaled units, so for h 480, y 100 and scale 0.5 it is 760
        // minus the header height.
        float scale = ReportTableSkiaRenderer.FitScale(layout, w - 2 * TablePad);
        float room = (h - y) / scale - layout.HeaderHeight;
        // Not even the header fits.
        if (room <= 0 || layout.RowHeight <= 0) return h;
        // Only whole rows are drawn: a room of 95 with a row height of 20 shows 4 rows.
        int rows = Math.Min(rt.Rows, (int)(room / layout.RowHeight));
        c.Save();
        c.Translate(TablePad, y);
        c.Scale(scale);
        ReportTableSkiaRenderer.Draw(c, rt, layout, 0, rows);
        c.Restore();
        // The new cursor is the header plus the drawn rows, converted back to card pixels by the
        // scale.
        return y + (layout.HeaderHeight + rows * layout.RowHeight) * scale;
    }

    /// <summary>Titled report tables down a white card, as many as fit; null when none has rows.</summary>
    private static byte[] Report(IReadOnlyList<(string Title, ReportTable Table)> sections, int w, int h)
    {
        // Tables without rows are dropped before any drawing, so null means nothing at all would
        // show.
        var shown = (sections ?? []).Where(s => s.Table is { Rows: > 0 }).ToList();
        if (shown.Count == 0) return null;
        using var surface = SKSurface.Create(new SKImageInfo(w, h));
        if (surface == null) return null;
        var c = surface.Canvas;
        c.Clear(SKColors.White);
        float y = 0;
        foreach (var (title, table) in shown)
        {
            // Sections stop once the cursor reaches the bottom; a table that starts above the
            // bottom shows only the rows that fit.
            if (y >= h) break;
            y = DrawSectionTitle(c, title, y);
            y = DrawTable(c, table, y, w, h) + SectionGap;
        }
        using var snap = surface.Snapshot();
        using var img = snap.Encode(SKEncodedImageFormat.Png, 90);
        return img?.ToArray();
    }

    private static float DrawSectionTitle(SKCanvas c, string title, float y)
    {
        // An untitled section takes no vertical space.
        if (string.IsNullOrEmpty(title)) return y;
        using var paint = new SKPaint
        {
            Color = SKColors.Black, IsAntialias = true, TextSize = TableFontSize + 1, Typeface = StratumTheme.Bold,
        };
        // From a cursor of 0 the baseline is 4 + 12 = 16, and the next cursor is 4 + 18 = 22.
        c.DrawText(SingleLine(title), TablePad, y + TablePad / 2 + TableFontSize + 1, paint);
        return y + TablePad / 2 + (TableFontSize + 1) * 1.5f;
    }

    /// <summary>
    /// The process capability sheet: the histogram over the top part, then the capability
    /// tables in report order below it. False when there is no result to show.
    /// </summary>
    internal static bool DrawProcessCapability(SKCanvas c, Dataset ds, string id, int w, int h, int cellMode)
    {
        var rep = ds.ProcessCapability(id);
        // A missing report, or one with no index cells, draws nothing and returns false.
        if (rep == null || rep.Indices.CellTexts.Count == 0) return false;
        // The chart takes 55% of the height and at least one pixel; at h 480 that is 264.
        int chartH = Math.Max(1, (int)(h * 0.55f));
        if (ds.ProcessCapabilityDisplayList(id, cellMode, w, chartH) is { Count: > 0 } ops)
        {
            c.Save();
            // The clip keeps the histogram out of the table area below it.
            c.ClipRect(new SKRect(0, 0, w, chartH));
            DisplayListReplayer.Replay(c, ops);
            c.Restore();
        }
        // Tables start below the chart band even when the display list is empty.
        float y = chartH;
        foreach (var (title, table) in Sections(rep))
        {
            if (y >= h) break;
            y = DrawSectionTitle(c, title, y);
            y = DrawTable(c, table, y, w, h) + SectionGap;
        }
        return true;
    }
}
