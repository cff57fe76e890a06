using System;
using System.Collections.Generic;
using StratumWin.Native;
using SkiaSharp;

namespace StratumWin.Controls;

/// <summary>
/// Lays a report out on pages for print, PDF and the page image: the heading, rows line,
/// subtitle and leading chart at the top of the first page, then each section's label, table
/// and notes, divided between pages by <see cref="ReportPageFlow"/>.
/// </summary>
public static class ReportPageBuilder
{
    private const float PortraitW = 1200f;
    private const float PortraitH = 1500f;

    /// <summary>What one report export puts on its pages.</summary>
    public sealed class Input
    {
        public List<(string Title, ReportTable Table)> Sections { get; set; } = new();
        /// <summary>Whether each section carries its title above its table.</summary>
        public bool Sectioned { get; set; }
        public string? Heading { get; set; }
        /// <summary>The rows line for a width: its drawing and its height.</summary>
        public Func<float, (List<DrawOp> Ops, float Height)>? RowsBand { get; set; }
        public string? Subtitle { get; set; }
        public bool Landscape { get; set; }
        public float ReportFontSize { get; set; } = 13f;
        /// <summary>A chart drawn above the first table, for a width and height.</summary>
        public Func<double, double, List<DrawOp>>? LeadingChart { get; set; }
        /// <summary>The chrome for a page, given its index and the page count.</summary>
        public Func<int, int, ResolvedChrome>? ResolveChrome { get; set; }
        /// <summary>The table style in force; APA restyles the tables.</summary>
        public string? Style { get; set; }
    }

    /// <summary>The built pages: their size, chrome, and a drawer per page.</summary>
    public sealed class Pages
    {
        public float PageWidth { get; init; }
        public float PageHeight { get; init; }
        public List<ResolvedChrome> Chromes { get; } = new();
        public int PageCount => Chromes.Count;
        internal Func<int, PrintPageRenderer.ContentDrawer> Drawer { get; init; } = _ => (_, _) => { };

        /// <summary>The content drawer of page <paramref name="page"/>.</summary>
        public PrintPageRenderer.ContentDrawer Draw(int page) => Drawer(page);
    }

    /// <summary>One section, measured.</summary>
    private sealed record Section(string Label, ReportTable Table, ReportTableLayout Layout, float Scale,
                                  ReportFootnoteLayout.Block Notes, float LabelHeight);

    public static Pages Build(Input input)
    {
        float pageW = input.Landscape ? PortraitH : PortraitW;
        float pageH = input.Landscape ? PortraitW : PortraitH;
        var resolve = input.ResolveChrome ?? ((_, _) => new ResolvedChrome());
        var content = PrintPageRenderer.ContentRect(resolve(0, 1), pageW, pageH);
        float fs = input.ReportFontSize;
        float gap = fs * 1.5f;

        var sections = new List<Section>();
        var metrics = new List<ReportPageFlow.SectionMetrics>();
        foreach (var (title, source) in input.Sections)
        {
            var table = ReportStyleBridge.ForPage(source, input.Style);
            var layout = ReportTableSkiaRenderer.Measure(table, fs);
            float scale = ReportTableSkiaRenderer.FitScale(layout, content.Width);
            var notes = ReportTableSkiaRenderer.MeasureFootnotes(table, layout, content, fs);
            string label = input.Sectioned ? title ?? "" : "";
            float labelHeight = label.Length > 0 ? ReportTableSkiaRenderer.SubtitleHeight(fs, label) : 0f;
            sections.Add(new Section(label, table, layout, scale, notes, labelHeight));
            metrics.Add(new ReportPageFlow.SectionMetrics
            {
                RowCount = table.Rows,
                RowHeight = Math.Max(0.001f, layout.RowHeight * scale),
                LabelHeight = labelHeight,
                HeaderHeight = layout.HeaderHeight * scale,
                FootnoteHeight = notes.Height,
            });
        }

        // The first page opens with the heading, the rows line, the subtitle and the chart.
        float headingHeight = string.IsNullOrEmpty(input.Heading) ? 0f : ReportTableSkiaRenderer.SubtitleHeight(fs, input.Heading);
        var band = input.RowsBand?.Invoke(content.Width) ?? (new List<DrawOp>(), 0f);
        float subtitleHeight = string.IsNullOrEmpty(input.Subtitle) ? 0f : ReportTableSkiaRenderer.BannerHeight(fs, input.Subtitle);
        float chartHeight = input.LeadingChart == null ? 0f : Math.Min(content.Height * 0.4f, content.Width * 0.5f);
        float reserve = headingHeight + band.Height + subtitleHeight + (chartHeight > 0 ? chartHeight + gap : 0f);

        var flow = ReportPageFlow.Flow(metrics, content.Height, reserve, gap);
        bool centered = ReportTablePlacement.CentersTables(input.Sectioned, input.LeadingChart != null);

        PrintPageRenderer.ContentDrawer DrawPage(int page) => (canvas, rect) =>
        {
            if (page == 0)
            {
                float y = rect.Top;
                ReportTableSkiaRenderer.DrawSubtitle(canvas, input.Heading, rect.Left, y, rect.Width, fs);
                y += headingHeight;
                if (band.Ops.Count > 0)
                {
                    canvas.Save();
                    canvas.Translate(rect.Left, y);
                    DisplayListReplayer.Replay(canvas, band.Ops);
                    canvas.Restore();
                    DisplayListReplayer.NoteRowsLineSaid();
                }
                y += band.Height;
                if (!string.IsNullOrEmpty(input.Subtitle))
                    ReportTableSkiaRenderer.DrawBanner(canvas, input.Subtitle, rect.Left, y, rect.Width, fs);
                y += subtitleHeight;
                if (input.LeadingChart?.Invoke(rect.Width, chartHeight) is { Count: > 0 } ops)
                {
                    canvas.Save();
                    canvas.Translate(rect.Left, y);
                    canvas.ClipRect(new SKRect(0, 0, rect.Width, chartHeight));
                    DisplayListReplayer.Replay(canvas, ops);
                    canvas.Restore();
                }
            }
            if (page >= flow.Count) return;
            foreach (var block in flow[page])
            {
                var sec = sections[block.Section];
                float top = rect.Top + block.Y;
                if (block.Label && sec.Label.Length > 0)
                    ReportTableSkiaRenderer.DrawSubtitle(canvas, sec.Label, rect.Left, top, rect.Width, fs);
                top += sec.LabelHeight;
                float drawn = ReportTablePlacement.DrawnWidth(sec.Layout.TotalWidth, rect.Width);
                float left = ReportTablePlacement.Left(rect.Left, rect.Width, drawn, centered);
                canvas.Save();
                canvas.Translate(left, top);
                canvas.Scale(sec.Scale);
                ReportTableSkiaRenderer.Draw(canvas, sec.Table, sec.Layout, block.Start, block.Count);
                canvas.Restore();
                if (block.Footnotes)
                    ReportTableSkiaRenderer.DrawFootnotes(canvas, sec.Table, sec.Notes, left, rect.Top + block.NotesTop);
            }
        };

        var pages = new Pages { PageWidth = pageW, PageHeight = pageH, Drawer = DrawPage };
        for (int p = 0; p < flow.Count; p++) pages.Chromes.Add(resolve(p, flow.Count));
        return pages;
    }
}
