using System;
using System.Runtime.InteropServices;

namespace StratumWin.Native {
    /// Pure import-routing queries over C-ABI exports the native dlls
    /// carry.
    internal static partial class ImportFormatSupport {
        private const string Dll = "StratumBridge";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr stratum_import_route(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string path);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stratum_string_free(IntPtr ptr);

        private static string? Take(Func<IntPtr> export) {
            // A missing bridge library is skipped like in the other bridge
            // readers: a bare machine must land on the picker fallback, not
            // an exception.
            try {
                IntPtr p = export();
                // A null pointer means the export had no answer; it is not freed.
                if (p == IntPtr.Zero) return null;
                // The returned text is copied out before the pointer is freed, so the free always
                // runs, even when the copy throws.
                try { return Marshal.PtrToStringUTF8(p); }
                finally { stratum_string_free(p); }
            } catch (DllNotFoundException) { return null; }
              catch (EntryPointNotFoundException) { return null; }
        }

        /// The engine's ImportRoute contract: "[\"labelled\"]" /
        /// "[\"dataset\"]" / "[\"unreadable\",{error}]". Null (→ fall back
        /// to the picker) when the bridge is absent or the answer is
        /// unreadable.
        internal static Decision? Route(string path) {
            // Parse receives null when the bridge is absent, so Route falls back to the picker
            // instead of throwing.
            return Parse(Take(() => stratum_import_route(path)));
        }

        /// The localized unreadable card text, or null when the file is
        /// (or looks) readable.
        internal static string? UnreadableMessage(
                string path, Func<string, string> translate) {
            Decision? d = Route(path);
            // Only an Unreadable decision that carries a message yields text; labelled, dataset,
            // or an unreadable answer without a message all give null.
            return d is { Kind: ImportRouteKind.Unreadable, Message: { } message }
                ? BridgeError.Render(message, translate) : null;
        }

        /// A route answer: its kind by name or code ("dataset" is the text
        /// route), then for an unreadable file the error envelope or message.
        /// Null when the answer is missing or has no known kind.
        internal static Decision? Parse(string? json) {
            if (string.IsNullOrEmpty(json)) return null;
            try {
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;
                if (root.ValueKind != System.Text.Json.JsonValueKind.Array
                        || root.GetArrayLength() == 0
                        || root[0].ValueKind != System.Text.Json.JsonValueKind.String) return null;
                var name = root[0].GetString();
                ImportRouteKind kind;
                if (name == "dataset") kind = ImportRouteKind.Text;
                else if (!Enum.TryParse(name, true, out kind)
                        || !Enum.IsDefined(kind)) return null;
                BridgeError.Message? message = null;
                if (root.GetArrayLength() > 1
                        && root[1].ValueKind == System.Text.Json.JsonValueKind.Object)
                    message = root[1].TryGetProperty("key", out _)
                        ? BridgeError.ReadMessage(root[1])
                        : BridgeError.Parse(root[1].GetRawText())?.Message;
                return new Decision(kind, message);
            } catch (System.Text.Json.JsonException) { return null; }
        }

        internal sealed record Decision(
                ImportRouteKind Kind, BridgeError.Message? Message);
    }

    /// <summary>
    /// Unlike the other readers, this call is not guarded, so a missing bridge library throws here.
    /// </summary>
    public static class ImportHeaderRows {
        private const string Dll = "StratumBridge";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_import_name_row_fitting(
            int nameRow, int headerRows);

        /// The picker-ready header-row advice from the engine.
        public static int NameRowFitting(int nameRow, int headerRows)
            => stratum_import_name_row_fitting(nameRow, headerRows);
    }
}
