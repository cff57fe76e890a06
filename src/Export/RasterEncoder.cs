using SkiaSharp;

namespace StratumWin.Export;

/// <summary>
/// PNG, JPEG and TIFF export of a rendered picture, tagged with the
/// resolution its scale stands for.
/// </summary>
public static partial class RasterEncoder
{
    /// <summary>
    /// Quality 100 on the PNG path is ignored by lossless encoding.
    /// </summary>
    public const int JpegQuality = 92;
    public const double PointsPerInch = 72;

    public static bool IsRaster(string format) =>
        format == "PNG" || format == "JPEG" || format == "TIFF";

    /// <summary>
    /// Scale 1 is 72 dpi; scale 4.1667 gives about 300 dpi.
    /// </summary>
    public static double DpiFor(float scale) => PointsPerInch * scale;

    public static byte[]? Encode(SKImage image, string format, float scale) =>
        Encode(image, format, DpiFor(scale), DpiFor(scale));

    public static byte[]? Encode(SKImage image, string format, double dpiX, double dpiY)
    {
        if (image is null)
        {
            return null;
        }

        if (format == "TIFF")
        {
            return EncodeTiff(image, dpiX, dpiY);
        }

        var encoding = format == "JPEG" ? SKEncodedImageFormat.Jpeg : SKEncodedImageFormat.Png;
        using var data = image.Encode(encoding, format == "JPEG" ? JpegQuality : 100);
        var bytes = data?.ToArray();
        // Only PNG gets its density written here; JPEG bytes return untagged.
        if (bytes is null || encoding != SKEncodedImageFormat.Png)
        {
            return bytes;
        }

        return PngResolution.WithResolution(bytes, dpiX, dpiY);
    }

    /// <summary>
    /// The picture's premultiplied RGBA pixels as a TIFF; null when Skia cannot read them.
    /// </summary>
    private static byte[]? EncodeTiff(SKImage image, double dpiX, double dpiY)
    {
        using var bitmap = new SKBitmap(new SKImageInfo(image.Width, image.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
        if (!image.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes, 0, 0))
        {
            return null;
        }

        return TiffEncoder.Encode(bitmap.Bytes, image.Width, image.Height, dpiX, dpiY);
    }
}
