using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StratumWin.Native;

/// <summary>Thin wrapper over the native font-style helper that resolves a text element's effective weight and italic.</summary>
public static class FontStyleNative
{
	private const string Dll = "StratumBridge";

	private static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true };

	private sealed class EffectiveDto
	{
		public string Weight { get; set; } = "";
		public bool Italic { get; set; }
	}

	/// <summary>What a text element over the given chart default renders as, resolved by the engine; the chart default when the engine gives none.</summary>
	public static (string Weight, bool Italic) Effective(JsonObject? font, string defaultWeight, bool defaultItalic)
	{
		// A null font goes across as a null string, and the engine resolves the element from the
		// chart default alone.
		var ptr = stratum_font_effective_style(font?.ToJsonString(), defaultWeight, defaultItalic ? 1 : 0);
		string? json;
		try
		{
			json = ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(ptr);
		}
		finally
		{
			// Freed only when non-null, and even if marshalling throws.
			if (ptr != IntPtr.Zero) stratum_string_free(ptr);
		}
		var e = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<EffectiveDto>(json!, Opts);
		// Empty output falls back to the chart default; malformed JSON still throws from
		// Deserialize.
		return e != null ? (e.Weight, e.Italic) : (defaultWeight, defaultItalic);
	}

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_font_effective_style(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string? fontJson,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string defaultWeight,
		int defaultItalic);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern void stratum_string_free(IntPtr ptr);
}
