/*
 * Fetches a chart's export page layout from the native bridge as JSON and decodes it into a record
 * whose canvas size is in floats, returning null whenever the answer is absent, unreadable or has
 * a zero or negative size. It also exposes a montage check for a page body by id.
 */
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>Resolved export page layout (StratumBridge chart_aspect_layout_catalog).</summary>
public sealed record ChartExportLayout(string Aspect, float CanvasWidth, float CanvasHeight);

public static class ChartAspectApi
{
    private static readonly JsonSerializerOptions Opts = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public static ChartExportLayout? ChartExportLayout(this Dataset ds, string id, string globalAspect, string? exportAspect = null)
    {
        // A null export aspect is sent as an empty string.
        var json = StratumNative.TakeString(ChartAspectNative.ExportLayoutJson(
            ds.Handle, id, globalAspect, exportAspect ?? ""));
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            var dto = JsonSerializer.Deserialize<LayoutDto>(json, Opts);
            // A width or height of zero or less rejects the whole layout. Accepted sizes are
            // narrowed from double to float.
            if (dto == null || dto.CanvasWidth <= 0 || dto.CanvasHeight <= 0) return null;
            return new ChartExportLayout(dto.Aspect, (float)dto.CanvasWidth, (float)dto.CanvasHeight);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// An empty id returns false without a native call.
    /// </summary>
    public static bool PageBodyIsMontage(this Dataset ds, string id) =>
        id.Length > 0 && ChartAspectNative.PageBodyIsMontage(ds.Handle, id) != 0;

    private sealed class LayoutDto
    {
        public string Aspect { get; set; } = "";

        public double CanvasWidth { get; set; }

        public double CanvasHeight { get; set; }
    }
}
