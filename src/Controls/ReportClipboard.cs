using System.Windows;
using StratumWin.Export;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using SkiaSharp;

namespace StratumWin.Controls;

public static class ReportClipboard
{
    /// <summary>Whether report copy/export is allowed under the current license (window
    /// origin); true when no license manager is present.</summary>
    internal static bool AllowedOut() =>
        App.License?.RequireUnlock(LicenseManager.UnlockReason.Copy,
                                   LicenseManager.UnlockOrigin.Window) ?? true;

    /// <summary>Copy the report as HTML and plain text, with the image <paramref name="image"/>
    /// gives when there is one. Nothing is copied when the licence refuses.</summary>
    public static void Copy(Func<int, string> exporter, Func<System.Windows.Media.Imaging.BitmapSource?>? image = null)
    {
        if (!AllowedOut()) return;
        var (html, plain) = ReportClipboardPayload.Build(exporter);
        var data = new DataObject();
        if (!string.IsNullOrEmpty(html)) data.SetData(DataFormats.Html, CfHtml.Build(html));
        data.SetData(DataFormats.UnicodeText, plain);
        if (image?.Invoke() is { } bitmap) data.SetImage(bitmap);
        Clipboard.SetDataObject(data, true);
    }

    /// <summary>Copy the report in one format: its text always, filling the HTML or RTF slot
    /// when the format is that one.</summary>
    public static void CopyAs(Func<int, string> exporter, int format)
    {
        if (!AllowedOut()) return;
        var (html, text) = ReportClipboardPayload.BuildAs(exporter, format);
        var data = new DataObject();
        if (!string.IsNullOrEmpty(html)) data.SetData(DataFormats.Html, CfHtml.Build(html));
        if (ReportClipboardPayload.RtfSlot(format, text) is { } rtf) data.SetData(DataFormats.Rtf, rtf);
        data.SetData(DataFormats.UnicodeText, text);
        Clipboard.SetDataObject(data, true);
    }
}
