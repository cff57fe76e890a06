using System.Runtime.InteropServices;

namespace StratumWin.Native;

public static class ColumnRailNative
{
    const string Dll = "StratumBridge";
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr stratum_column_rail_count_label(int matched, int total);
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)] static extern void stratum_string_free(IntPtr p);

    // "12 of 34 columns" / "3 of 34 columns selected". Hands the selection
    // straight to this library and renders the result, so the two surfaces can't
    // disagree.
    public static string CountLabel(int matched, int total, Func<string, string>? translate)
    {
        var p = stratum_column_rail_count_label(matched, total);
        if (p == IntPtr.Zero) return "";
        string s;
        // The native buffer is freed in finally so it is released even if decoding fails. The
        // string must be copied out before the free, because p is invalid after it.
        try { s = Marshal.PtrToStringUTF8(p)!; }
        finally { stratum_string_free(p); }
        return BridgeError.RenderOpMessage(s, translate) ?? "";
    }
}
