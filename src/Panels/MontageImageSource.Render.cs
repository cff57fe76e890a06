using System.Collections.Generic;
using System.Text.Json;
using SkiaSharp;
using StratumWin.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

public sealed partial class MontageImageSource
{
    private static readonly JsonSerializerOptions ChromeOpts = new() { PropertyNameCaseInsensitive = true };

    /// <summary>The empty slots the picture leaves out: on this page, or on every page for the
    /// whole montage.</summary>
    public int EmptySlotCount => MontageLayoutApi.EmptySlotCount(_ds.Handle, _id, _page < 0 ? null : _page);

    /// <summary>Each page's header, footer and title, as the engine resolves them for the
    /// montage, one per page.</summary>
    public IReadOnlyList<ResolvedChrome> PageChromes
    {
        get
        {
            int n = PageCount;
            var chromes = new List<ResolvedChrome>(n);
            for (int p = 0; p < n; p++)
            {
                ResolvedChrome chrome;
                try
                {
                    chrome = JsonSerializer.Deserialize<ResolvedChrome>(_ds.ResolvedChromeJson(_id, p, n), ChromeOpts)
                        ?? new ResolvedChrome();
                }
                catch (JsonException) { chrome = new ResolvedChrome(); }
                chrome.BodyIsMontage = true;
                chromes.Add(chrome);
            }
            return chromes;
        }
    }

    /// <summary>Draws the page into the rectangle: the title across the top, then each pane's
    /// card in its pane, a table pane at the montage's table scale, with its letter when the
    /// montage shows letters.</summary>
    public void RenderInto(SKCanvas canvas, float x, float y, float w, float h)
    {
        canvas.Save();
        canvas.Translate(x, y);
        float top = _title?.Draw(canvas, w) ?? 0;
        float bodyH = Math.Max(0, h - top);
        var layout = _page < 0
            ? MontageApi.Layout(_ds.Handle, _id, 0, top, w, bodyH)
            : MontageApi.PageLayout(_ds.Handle, _id, _page, 0, top, w, bodyH);
        double tableScale = _page < 0
            ? MontageApi.TableScaleIn(_ds.Handle, _id, w, bodyH)
            : MontageApi.PageTableScaleIn(_ds.Handle, _id, _page, w, bodyH);
        using var letterPaint = new SKPaint
        {
            IsAntialias = true, Color = StratumTheme.Foreground, Typeface = StratumTheme.Bold, TextSize = 16,
        };
        foreach (var pane in layout.Panes)
        {
            if (pane.Width <= 0 || pane.Height <= 0) continue;
            float px = (float)pane.X, py = (float)pane.Y, pw = (float)pane.Width, ph = (float)pane.Height;
            canvas.Save();
            canvas.ClipRect(new SKRect(px, py, px + pw, py + ph));
            switch (_paneChart(pane.Card))
            {
                case MontageTablePicture table: table.RenderInto(canvas, px, py, pw, ph, tableScale); break;
                case { } chart: chart.RenderInto(canvas, px, py, pw, ph); break;
            }
            canvas.Restore();
            if (layout.Letters && pane.Letter.Length > 0)
                canvas.DrawText(pane.Letter, px + 6, py + 6 + letterPaint.TextSize, letterPaint);
        }
        canvas.Restore();
    }
}
