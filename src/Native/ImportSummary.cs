/*
 * Reads two strings the engine returns over the C ABI, a dataset's import summary and the review
 * reason behind the last import error, and turns them into typed values. Take copies each returned
 * UTF-8 string, frees the native buffer with stratum_string_free, and turns a missing library or
 * entry point into null. For and ReviewForLastError pass that text to Parse and ParseReason. Parse
 * picks the review reason, message parts, source path and separator out of a JSON object, and
 * Readout.Render joins the translated parts. InspectorAxisKinds is a separate settings holder for
 * axis controls, with bit flags for the scale controls and a key swap for flipped coordinates.
 */
using System;
using System.Collections.Generic;

namespace StratumWin.Native {
    /// A dataset's import summary from the engine, read off the
    /// stratum_dataset_import_summary export.
    internal static partial class ImportSummary {
        private const string Dll = "StratumBridge";
        /// <summary>
        /// The returned pointer is a UTF-8 string that Take releases through stratum_string_free
        /// once it has been copied.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(Dll, CallingConvention =
                System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr stratum_dataset_import_summary(IntPtr dataset);
        [System.Runtime.InteropServices.DllImport(Dll, CallingConvention =
                System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern IntPtr stratum_import_review_for_last_error();
        [System.Runtime.InteropServices.DllImport(Dll, CallingConvention =
                System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private static extern void stratum_string_free(IntPtr ptr);

        /// <summary>
        /// Take copies the text before releasing the buffer, and the finally releases it even if
        /// decoding throws; the catches cover only failures to load the library or find the export.
        /// </summary>
        private static string? Take(Func<IntPtr> export) {
            // A machine without the bridge library is skipped — a missing
            // summary must not throw on import.
            try {
                IntPtr p = export();
                // A null pointer means the engine had nothing to report, so there is no buffer to
                // free.
                if (p == IntPtr.Zero) return null;
                try { return System.Runtime.InteropServices.Marshal.PtrToStringUTF8(p); }
                finally { stratum_string_free(p); }
            } catch (DllNotFoundException) { return null; }
              catch (EntryPointNotFoundException) { return null; }
        }

        /// A missing library or an unreadable JSON is a null readout —
        /// callers speak nothing.
        internal static Readout? For(IntPtr dataset) {
            // The lambda captures the dataset handle so that Take can accept any export that takes
            // no arguments.
            return Parse(Take(() => stratum_dataset_import_summary(dataset)));
        }

        internal static ImportReviewReason? ReviewForLastError() {
            // The export takes no arguments, so it is passed as a method group; an absent or
            // unknown reason becomes null.
            return ParseReason(Take(stratum_import_review_for_last_error));
        }

        /// The readout in the summary JSON: <c>review</c> (a raw reason),
        /// <c>parts</c> (messages), <c>source_path</c> and <c>separator</c>.
        /// Null when there is no JSON object.
        internal static Readout? Parse(string? json) {
            // Null or empty text returns null before parsing is tried.
            if (string.IsNullOrEmpty(json)) return null;
            try {
                // The using disposes the document when the method returns; the strings read from
                // it are copies, so they outlive it.
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                var root = doc.RootElement;
                // A JSON array or scalar is not a summary, so only an object yields a readout.
                if (root.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
                var readout = new Readout();
                // Each field is optional and checked for its JSON kind; a missing or wrong-typed
                // field leaves the Readout default in place instead of failing the parse.
                if (root.TryGetProperty("review", out var review)
                        && review.ValueKind == System.Text.Json.JsonValueKind.String)
                    readout.Review = ParseReason(review.GetString());
                if (root.TryGetProperty("parts", out var parts)
                        && parts.ValueKind == System.Text.Json.JsonValueKind.Array)
                    foreach (var part in parts.EnumerateArray())
                        if (BridgeError.ReadMessage(part) is { } message) readout.Parts.Add(message);
                if (root.TryGetProperty("source_path", out var path)
                        && path.ValueKind == System.Text.Json.JsonValueKind.String)
                    readout.SourcePath = path.GetString();
                if (root.TryGetProperty("separator", out var separator)
                        && separator.ValueKind == System.Text.Json.JsonValueKind.String)
                    readout.Separator = separator.GetString() ?? readout.Separator;
                return readout;
            } catch (System.Text.Json.JsonException) { return null; }
        }

        /// The reason named by a raw value (bare or as a JSON string), the
        /// inverse of <see cref="RawValue"/>; null for none or an unknown one.
        internal static ImportReviewReason? ParseReason(string? raw) {
            // Text that starts with a quote and has more than one character is treated as a JSON
            // string literal and unescaped, so "\"no_data_rows\"" becomes no_data_rows; a
            // malformed literal gives null, and a lone quote reaches the switch and also maps to
            // null.
            if (raw is { Length: > 1 } && raw[0] == '"') {
                try { raw = System.Text.Json.JsonSerializer.Deserialize<string>(raw); }
                catch (System.Text.Json.JsonException) { return null; }
            }
            // Matching is exact and case-sensitive, and null reaches the discard arm.
            return raw switch {
                "undecodable_bytes" => ImportReviewReason.UndecodableBytes,
                "one_column_despite_delimiters" => ImportReviewReason.OneColumnDespiteDelimiters,
                "no_data_rows" => ImportReviewReason.NoDataRows,
                _ => null,
            };
        }

        /// <summary>
        /// The discard arm covers NoDataRows and any other enum value, so ParseReason(RawValue(r))
        /// returns r for each of the three named reasons.
        /// </summary>
        internal static string RawValue(ImportReviewReason reason) => reason switch {
            ImportReviewReason.UndecodableBytes => "undecodable_bytes",
            ImportReviewReason.OneColumnDespiteDelimiters
                => "one_column_despite_delimiters",
            _ => "no_data_rows",
        };

        /// <summary>
        /// A mutable holder that Parse fills field by field.
        /// </summary>
        internal sealed class Readout {
            public ImportReviewReason? Review;
            public List<BridgeError.Message> Parts = new List<BridgeError.Message>();
            public string? SourcePath;
            /// <summary>
            /// This default is kept when the JSON carries no separator string.
            /// </summary>
            public string Separator = " · ";

            /// <summary>
            /// Each part is translated through BridgeError.Render in order and joined with
            /// Separator; with no parts the result is an empty string.
            /// </summary>
            public string Render(Func<string, string> translate) {
                List<string> localized = new List<string>(Parts.Count);
                foreach (var part in Parts)
                    localized.Add(BridgeError.Render(part, translate));
                return string.Join(Separator, localized);
            }
        }
    }

    /// <summary>
    /// The defaults describe two continuous axes that accept a log scale, with x rotatable and
    /// neither axis gridded.
    /// </summary>
    public sealed class InspectorAxisKinds {
        public bool HasAxes { get; set; } = true;
        public bool XContinuous { get; set; } = true;
        public bool YContinuous { get; set; } = true;
        public bool XSupportsLog { get; set; } = true;
        public bool YSupportsLog { get; set; } = true;
        public bool XRotatable { get; set; } = true;
        public bool XGridded { get; set; }
        public bool YGridded { get; set; }
        public bool YRotatable { get; set; }
        /// <summary>
        /// A bit set of the Scale constants below; the default 1 | 2 | 4 = 7 turns on all three
        /// controls.
        /// </summary>
        public int XScaleControls { get; set; } = ScaleReverse | ScaleTickInterval | ScaleMinorGridlines;
        public int YScaleControls { get; set; } = ScaleReverse | ScaleTickInterval | ScaleMinorGridlines;
        // coord_flip renders y on "x" and x on "y"; controls and fields
        // follow what the axis shows, while storage stays keyed by what a
        // spec's coord flag means.
        public bool StorageSwapped { get; set; }

        /// <summary>
        /// Powers of two, so the flags combine with | and are tested with &amp;.
        /// </summary>
        public const int ScaleReverse = 1;
        public const int ScaleTickInterval = 2;
        public const int ScaleMinorGridlines = 4;

        /// <summary>
        /// The swap happens only when StorageSwapped is set, and only between "xAxis" and "yAxis";
        /// for example, a swapped "yAxis" maps to "xAxis", and any other key is returned unchanged.
        /// </summary>
        public string StorageKey(string shownKey) => StorageSwapped
            ? shownKey == "xAxis" ? "yAxis" : shownKey == "yAxis" ? "xAxis" : shownKey
            : shownKey;
    }
}
