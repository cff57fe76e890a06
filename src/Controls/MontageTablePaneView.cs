using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>A table-pane card as its montage pane shows it: the chosen table under its title,
/// with its caption, at the scale the montage gives its tables.</summary>
public sealed class MontageTablePaneView : FrameworkElement
{
    private static readonly (string Label, string Key)[] Horizontal =
        [("Left", "left"), ("Center", "center"), ("Right", "right")];
    private static readonly (string Label, string Key)[] Vertical =
        [("Top", "top"), ("Middle", "middle"), ("Bottom", "bottom")];

    private readonly Dataset _ds;
    private readonly string _id;
    private double _scale;
    private MontageTablePaneInfo? _info;
    private ReportTable? _table;

    public MontageTablePaneView(Dataset ds, string id)
    {
        _ds = ds;
        _id = id;
        Picture = new MontageTablePicture(this);
        ClipToBounds = true;
        ContextMenu = new ContextMenu();
        ContextMenuOpening += (_, _) => BuildMenu();
    }

    /// <summary>The montage's table scale; the table reflows to it.</summary>
    public double Scale
    {
        set { _scale = value; InvalidateVisual(); }
    }

    /// <summary>The pane's table as a picture, for the montage's export and print.</summary>
    public IChartImageSource Picture { get; }

    private static string Prefs => Model.Preferences.Load().ChartExportAspect;

    /// <summary>Reads the pane's table and its settings again and redraws.</summary>
    public void Refresh()
    {
        _info = MontageApi.TablePane(_ds.Handle, _id, Prefs);
        _table = MontageApi.Table(_ds.Handle, _id);
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        // The white ground also makes the whole pane take clicks.
        dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
        double w = ActualWidth, h = ActualHeight;
        if (w < 1 || h < 1 || _info == null) return;
        var png = EncodeBitmap(w, h, (float)VisualTreeHelper.GetDpi(this).PixelsPerDip, _scale);
        if (png == null) return;
        dc.DrawImage(Thumbnails.ToBitmap(png), new Rect(0, 0, w, h));
    }

    internal byte[]? EncodeBitmap(double w, double h, float pixels, double scale,
        SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
    {
        using var surface = SKSurface.Create(new SKImageInfo(
            Math.Max(1, (int)Math.Round(w * pixels)), Math.Max(1, (int)Math.Round(h * pixels))));
        if (surface == null) return null;
        surface.Canvas.Clear(SKColors.White);
        surface.Canvas.Scale(pixels);
        RenderInto(surface.Canvas, 0, 0, (float)w, (float)h, scale);
        using var img = surface.Snapshot();
        using var data = img.Encode(format, quality);
        return data?.ToArray();
    }

    /// <summary>Draws the title, the table and the caption into the rectangle at
    /// <paramref name="scale"/> (0: fitted), placed by the pane's alignment.</summary>
    internal void RenderInto(SKCanvas canvas, float x, float y, float w, float h, double scale)
    {
        if (_info == null) Refresh();
        if (_info is not { } info) return;
        double fit = info.Width > 0 && info.Height > 0 ? Math.Min(w / info.Width, h / info.Height) : 1;
        // The montage's scale is kept unless the table would then spill out of its rectangle.
        float s = (float)(scale > 0 ? Math.Min(scale, fit) : fit);
        float cw = (float)info.Width * s, ch = (float)info.Height * s;
        canvas.Save();
        canvas.ClipRect(new SKRect(x, y, x + w, y + h));
        canvas.Translate(x + (w - cw) * (float)Math.Clamp(info.AlignX, 0, 1),
                         y + (h - ch) * (float)Math.Clamp(info.AlignY, 0, 1));
        canvas.Scale(s);
        float inset = (float)info.Inset, top = inset;
        using var paint = new SKPaint { IsAntialias = true, Color = SKColors.Black };
        if (info.Title.Length > 0)
        {
            paint.Typeface = Theme.StratumTheme.Bold;
            paint.TextSize = (float)info.TitleFontSize;
            canvas.DrawText(info.Title, inset, top + paint.TextSize, paint);
            top += paint.TextSize * 1.2f + (float)info.Spacing;
        }
        if (_table is { } rt)
        {
            var layout = ReportTableSkiaRenderer.Measure(rt, (float)info.FontSize);
            canvas.Save();
            canvas.Translate(inset, top);
            ReportTableSkiaRenderer.Draw(canvas, rt, layout, 0, rt.Rows);
            canvas.Restore();
            top += layout.HeaderHeight + rt.Rows * layout.RowHeight + (float)info.Spacing;
        }
        if (info.Caption.Length > 0)
        {
            paint.Typeface = Theme.StratumTheme.Regular;
            paint.TextSize = (float)info.FontSize;
            paint.Color = new SKColor(0x66, 0x66, 0x66);
            canvas.DrawText(info.Caption, inset, top + paint.TextSize, paint);
        }
        canvas.Restore();
    }

    /// <summary>The pane's menu: the table to show, and where it sits in the pane.</summary>
    private void BuildMenu()
    {
        ContextMenu.Items.Clear();
        if (_info == null) Refresh();
        if (_info is not { } info) return;
        var table = new MenuItem { Header = Loc.T("Table") };
        foreach (var c in info.Choices)
        {
            var item = new MenuItem { Header = c.Title, IsCheckable = true, IsChecked = c.Key == info.Selected, IsEnabled = c.Fits };
            string key = c.Key;
            item.Click += (_, _) => { if (MontageApi.SetTable(_ds.Handle, _id, key, Prefs)) Refresh(); };
            table.Items.Add(item);
        }
        ContextMenu.Items.Add(table);
        string h = Horizontal[(int)Math.Round(Math.Clamp(info.AlignX, 0, 1) * 2)].Key;
        string v = Vertical[(int)Math.Round(Math.Clamp(info.AlignY, 0, 1) * 2)].Key;
        var align = new MenuItem { Header = Loc.T("Alignment") };
        foreach (var (label, key) in Horizontal) align.Items.Add(AlignItem(label, key == h, key, v));
        align.Items.Add(new Separator());
        foreach (var (label, key) in Vertical) align.Items.Add(AlignItem(label, key == v, h, key));
        ContextMenu.Items.Add(align);
    }

    private MenuItem AlignItem(string label, bool on, string horizontal, string vertical)
    {
        var item = new MenuItem { Header = Loc.T(label), IsCheckable = true, IsChecked = on };
        item.Click += (_, _) => { if (MontageApi.SetTableAlignment(_ds.Handle, _id, horizontal, vertical)) Refresh(); };
        return item;
    }
}

/// <summary>A montage table pane as a picture: fitted to the rectangle it is given, or at the
/// montage's own table scale.</summary>
public sealed class MontageTablePicture : IChartImageSource
{
    private readonly MontageTablePaneView _view;

    internal MontageTablePicture(MontageTablePaneView view) => _view = view;

    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h) =>
        _view.RenderInto(canvas, x, y, w, h, 0);

    /// <summary>Draws at the montage's table scale.</summary>
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h, double scale) =>
        _view.RenderInto(canvas, x, y, w, h, scale);

    public byte[] EncodeBitmap(double w, double h, float scale, SKEncodedImageFormat format, int quality) =>
        _view.EncodeBitmap(w, h, scale, 0, format, quality) ?? [];

    public byte[] EncodePdf(bool landscape)
    {
        float pw = landscape ? 1500f : 1200f, ph = landscape ? 1200f : 1500f;
        using var ms = new MemoryStream();
        using (var doc = SKDocument.CreatePdf(ms))
        {
            var canvas = doc.BeginPage(pw, ph);
            canvas.Clear(SKColors.White);
            RenderInto(canvas, 0, 0, pw, ph);
            doc.EndPage();
        }
        return ms.ToArray();
    }
}
