/*
 * Asks the bridge for a summary picker footer built from a JSON state, copies the returned UTF-8
 * JSON message and frees it, then renders that message through the caller's translate function.
 */
using System.Runtime.InteropServices;

namespace StratumWin.Native;

public static class SummaryPickerFooter
{
    private const string Dll = "StratumBridge";

    [DllImport(Dll, EntryPoint = "stratum_summary_picker_footer", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint FooterPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string stateJson);

    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void StringFree(nint p);

    public static string Render(string stateJson, Func<string, string> translate)
    {
        var ptr = FooterPtr(stateJson);
        if (ptr == nint.Zero) return "";
        string json;
        // The free sits in finally, so the pointer is released once even if the copy throws, and
        // only after the copy has finished.
        try { json = Marshal.PtrToStringUTF8(ptr)!; }
        finally { StringFree(ptr); }
        return BridgeError.RenderOpMessage(json, translate) ?? "";
    }
}
