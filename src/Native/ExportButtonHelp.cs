using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>Tooltip text for the export buttons, from the engine.</summary>
public static class ExportButtonHelp
{
	private const string Dll = "StratumBridge";

	/// <summary>The tooltip line for one export button: the engine's sentence for the mode, passed through the render-op message translation. Empty when the engine gives none.</summary>
	public static string For(string mode, Func<string, string> translate)
	{
		// A null mode is passed as the empty string, so the native call never receives null.
		var ptr = stratum_export_button_help(mode ?? "");
		if (ptr == IntPtr.Zero) return "";
		string text;
		// The text is copied before the engine frees its buffer in the finally block.
		try { text = Marshal.PtrToStringUTF8(ptr); }
		finally { StringFree(ptr); }
		// The engine's text may name a render-op message, so it is translated through the caller's
		// function before display.
		return BridgeError.RenderOpMessage(text, translate) ?? "";
	}

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_export_button_help(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string mode);

	[DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
	private static extern void StringFree(IntPtr p);
}
