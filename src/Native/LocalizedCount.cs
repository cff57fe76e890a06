/*
 * Two small bridges to string exports in the engine: LocalizedCount gets a count marker and
 * renders it through BridgeError.RenderOpMessage with the caller's translator, and ModeDisplayName
 * maps an analysis mode name to its display name. Both copy the returned UTF-8 string and free it
 * with stratum_string_free in a finally.
 */
using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native {
    /// Localized count noun — the single implementation shared with every
    /// ported shell.
    public static class LocalizedCount {
        private const string Dll = "StratumBridge";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr stratum_localized_count(
            long n,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string one,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string many);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stratum_string_free(IntPtr p);

        /// `n` may be negative (a delta). The engine returns a marker that
        /// is rendered through the shared resolver.
        public static string Render(
            long n, string one, string many, Func<string, string> translate)
        {
            IntPtr p = stratum_localized_count(n, one, many);
            // A null pointer leaves no marker to render, so the result is an empty string.
            if (p == IntPtr.Zero) {
                return "";
            }

            try {
                // The ! holds because the pointer has already been checked as nonzero; the ?? ""
                // covers a marker that the resolver returns as null.
                string marker = Marshal.PtrToStringUTF8(p)!;
                return BridgeError.RenderOpMessage(marker, translate) ?? "";
            } finally {
                // The buffer is freed after the copy, even if rendering throws.
                stratum_string_free(p);
            }
        }
    }

    /// Engine-owned grid mode names.
    public static class ModeDisplayName {
        private const string Dll = "StratumBridge";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr stratum_analysis_mode_display_name(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string mode);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stratum_string_free(IntPtr ptr);

        public static string Of(string mode) {
            IntPtr p = stratum_analysis_mode_display_name(mode);
            if (p == IntPtr.Zero) {
                // Unknown input: echo the raw value back.
                return mode;
            }

            try {
                // A null decode also falls back to the raw mode name.
                return Marshal.PtrToStringUTF8(p) ?? mode;
            } finally {
                stratum_string_free(p);
            }
        }
    }
}
