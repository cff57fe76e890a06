using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Import bridge calls: sessions, labelled files, progress.
internal static partial class StratumNative
{
    /// <summary>Import close.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_close", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ImportClose(nint session);

    /// <summary>Import handles labelled: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_handles_labelled", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ImportHandlesLabelled([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Import labelled; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_labelled", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportLabelled([MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    /// <summary>Import labelled with progress; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_labelled_with_progress", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportLabelledWithProgress([MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name, nint progress);

    /// <summary>Import open; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportOpen([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Import progress cancel.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_progress_cancel", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ImportProgressCancel(nint progress);

    /// <summary>Import progress free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_progress_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ImportProgressFree(nint h);

    /// <summary>Import progress new; a native handle, zero on failure.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_progress_new", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportProgressNew();

    /// <summary>Import progress set span.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_progress_set_span", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ImportProgressSetSpan(nint progress, double lower, double upper);

    /// <summary>Import session analyze; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_session_analyze", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportSessionAnalyzePtr(nint session,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string configJson);

    /// <summary>Import session build; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_session_build", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportSessionBuildPtr(nint session, [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    /// <summary>Import session encoding; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_session_encoding", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportSessionEncodingPtr(nint session);

    /// <summary>Import session set encoding: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_session_set_encoding", CallingConvention = CallingConvention.Cdecl)]
    public static extern int ImportSessionSetEncoding(nint session,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string encoding);

    /// <summary>Import text encodings; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_import_text_encodings", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ImportTextEncodingsPtr();
}
