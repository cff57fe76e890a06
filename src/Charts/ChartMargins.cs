/*
 * Holds inset constants for chart host canvases and a contract for encoding a chart as bitmap or
 * PDF bytes, or drawing it into a canvas rectangle.
 */
using SkiaSharp;
namespace StratumWin.Charts;
public static class ChartMargins
{
    public const float HostCanvasInset = 16f;
    public const float PreviewHostCanvasInset = 4f;
}
public interface IChartImageSource
{
    byte[] EncodeBitmap(double logicalW, double logicalH, float scale, SKEncodedImageFormat format, int quality);
    byte[] EncodePdf(bool landscape);
    void RenderInto(SKCanvas canvas, float x, float y, float w, float h);
}
