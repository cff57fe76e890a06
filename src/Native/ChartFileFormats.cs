/*
 * Asks the native bridge for the file extension of a chart image format and throws when there is
 * none. An empty answer marks a format that cannot be saved to a file.
 */
using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>Which chart image formats are file extensions vs clipboard-only.</summary>
public static class ChartFileFormats
{
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_chart_file_extension")]
    private static extern IntPtr FileExtensionPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string format);

    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_string_free")]
    private static extern void StringFree(IntPtr p);

    /// <summary>File extension without the dot, or throws if the format is clipboard-only.</summary>
    public static string FileExtension(string format)
    {
        // A null format is sent as an empty string. A null pointer leaves ext empty, which leads
        // to the throw below.
        var p = FileExtensionPtr(format ?? "");
        string ext = "";
        if (p != IntPtr.Zero)
        {
            try
            {
                ext = Marshal.PtrToStringUTF8(p) ?? "";
            }
            finally
            {
                // Freed in finally so the native buffer is returned even if conversion throws.
                StringFree(p);
            }
        }

        if (ext.Length == 0)
        {
            throw new ArgumentException($"Not a chart file format: \"{format}\"", nameof(format));
        }

        return ext;
    }
}
