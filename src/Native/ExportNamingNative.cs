using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>Thin wrapper over the native gallery export naming helpers: per-page file names, available stems, and the document's default file name.</summary>
public static class ExportNamingNative
{
	private const string Dll = "StratumBridge";

	/// <summary>The document's default file name from the engine; "Stratum.stratum" when the engine gives none.</summary>
	public static string DocumentDefaultFileName(string name)
	{
		// The engine returns null when it has no name; this fixed fallback keeps the save dialog
		// from getting an empty name.
		return TakeString(stratum_document_default_file_name(name)) ?? "Stratum.stratum";
	}

	/// <summary>The stem the engine finds free for the pages in <paramref name="dir"/>; the stem itself when the engine gives none.</summary>
	public static string AvailableStem(string dir, string stem, int pageCount, string ext) =>
		TakeString(stratum_gallery_available_stem_in_directory(dir, stem, pageCount, ext)) ?? stem;

	/// <summary>The stem the engine finds free against the given existing names; the stem itself when the engine gives none.</summary>
	public static string AvailableStem(string stem, int pageCount, string ext, IEnumerable<string> existingNames)
	{
		// The names cross the boundary as one JSON array string, so the engine sees the whole set
		// in one call.
		var namesJson = JsonSerializer.Serialize(existingNames);
		return TakeString(stratum_gallery_available_stem(stem, pageCount, ext, namesJson)) ?? stem;
	}

	/// <summary>The engine's file name for one page of an export; throws when the engine gives none.</summary>
	public static string PageFileName(string stem, int page, int pageCount, string ext)
	{
		// Unlike the stem lookups there is no fallback here, since a page has no sensible default
		// name.
		return TakeString(stratum_gallery_page_file_name(stem, page, pageCount, ext))
			?? throw new InvalidOperationException("the bridge gave no gallery page file name");
	}

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_document_default_file_name(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string name);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_gallery_available_stem_in_directory(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string dir,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string stem, int pageCount,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string ext);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_gallery_available_stem(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string stem, int pageCount,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string ext,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string namesJson);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern IntPtr stratum_gallery_page_file_name(
		[MarshalAs(UnmanagedType.LPUTF8Str)] string stem, int page, int pageCount,
		[MarshalAs(UnmanagedType.LPUTF8Str)] string ext);

	[DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
	private static extern void stratum_string_free(IntPtr ptr);

	/// <summary>
	/// Returns null for a null pointer; otherwise copies the UTF-8 text and always frees the
	/// engine's buffer.
	/// </summary>
	private static string TakeString(IntPtr ptr)
	{
		if (ptr == IntPtr.Zero) return null;
		try { return Marshal.PtrToStringUTF8(ptr); }
		finally { stratum_string_free(ptr); }
	}
}
