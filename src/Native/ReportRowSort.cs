using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// Ranks report rows on the native side (StratumBridge), the one shared Text/Value
/// ordering every platform uses.
/// </summary>
internal static class ReportRowSort {
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Sent to the native side as JSON, one entry per row in each list, with BlockStarts marking
    /// where a block of rows begins.
    /// </summary>
    private sealed class Input {
        public List<string?> Texts { get; set; } = [];
        public List<double?> Values { get; set; } = [];
        public List<bool> BlockStarts { get; set; } = [];
        public bool Ascending { get; set; }
        public bool ByMagnitude { get; set; }
    }

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_report_sort_order")]
    private static extern IntPtr SortOrderPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl, EntryPoint = "stratum_string_free")]
    private static extern void StringFree(IntPtr ptr);

    /// <summary>
    /// Copies the native UTF-8 string, then always returns the buffer to the bridge's own free
    /// function, even if the copy throws.
    /// </summary>
    private static string? TakeString(IntPtr ptr) {
        if (ptr == IntPtr.Zero) {
            return null;
        }

        try {
            return Marshal.PtrToStringUTF8(ptr);
        }
        finally {
            StringFree(ptr);
        }
    }

    /// <summary>
    /// Named floating literals let NaN and infinity round-trip, since the plain JSON number format
    /// has no way to carry them.
    /// </summary>
    private static readonly System.Text.Json.JsonSerializerOptions Opts = new() {
        PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never,
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };
}
