using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace StratumWin.Model;

/// <summary>
/// Which exports carry a UTF-8 BOM.
///
/// The rule lives in the native bridge; this only reads it over the C ABI.
/// </summary>
public static class ExportEncoding
{
    [DllImport("StratumBridge", EntryPoint = "stratum_export_uses_byte_order_mark", CallingConvention = CallingConvention.Cdecl)]
    private static extern int UsesByteOrderMarkRaw([MarshalAs(UnmanagedType.LPUTF8Str)] string fileExtension);

    /// <summary>
    /// Null is passed to the bridge as an empty string, and any nonzero result means a BOM is used.
    /// </summary>
    public static bool UsesByteOrderMark(string? fileExtension)
        => UsesByteOrderMarkRaw(fileExtension ?? "") != 0;

    // Cached: one shared instance per shape.
    private static readonly UTF8Encoding WithMark = new(encoderShouldEmitUTF8Identifier: true);
    private static readonly UTF8Encoding WithoutMark = new(encoderShouldEmitUTF8Identifier: false);

    public static Encoding For(string? fileExtension)
        => UsesByteOrderMark(fileExtension) ? WithMark : WithoutMark;

    /// <summary>
    /// The encoding decides whether File.WriteAllText writes the UTF-8 BOM, so text and extension
    /// together fix the bytes on disk.
    /// </summary>
    public static void WriteText(string path, string text, string? fileExtension)
        => File.WriteAllText(path, text, For(fileExtension));
}
