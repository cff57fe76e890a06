using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native
{
    /// <summary>
    /// D-184 Phase 3 — the report data table's geometry, owned by the engine and shared by
    /// the renderer, the measurement harness and the benchmark. <see cref="Resolve"/> takes
    /// the engine's measured facts (see <see cref="ReportTableMeasurements"/>) and windowing
    /// policy (see <see cref="EngineConstants"/>) and returns the resolved layout; Windows then
    /// only writes it to PDF or draws it. No Windows API necessory: the measurement is behind
    /// the facts' <see cref="ITextMeasurer"/>.
    /// </summary>
    public static class ReportTableGeometry
    {
        // Shared marshal options for every result the engine builds (D-193). `Never`: omitting the
        // banding arrays would silently zero column bands and pass, having checked nothing.
        private static readonly JsonSerializerOptions Opts = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        };

        // ---- P/Invoke -------------------------------------------------------------------------
        private const string Dll = "StratumBridge";

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint stratum_report_table_geometry(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint stratum_report_table_visible_range(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint stratum_report_table_measured_texts(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern nint stratum_report_drawn_row_labels(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string inputJson);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stratum_string_free(nint ptr);

        private static string TakeString(nint ptr)
        {
            // Typed `nint` rather than `string`: with `string return`, .NET marshals to
            // null but still hands us the engine's pointer uncopied, leaking it (D-203).
            if (ptr == System.IntPtr.Zero) return null;
            // The copy is made before the free in finally, so the managed string survives while
            // the engine buffer is always released, even if decoding throws.
            try { return Marshal.PtrToStringUTF8(ptr); }
            finally { stratum_string_free(ptr); }
        }

        /// <summary>Resolve the table's geometry. Null when the engine is unreachable.</summary>
        public static Layout Resolve(
            ReportGeometryFacts facts, List<string> visibleColumnKeys, Metrics metrics)
        {
            // Any missing input yields null, the same result as an unreachable engine, so callers
            // handle one failure case.
            if (facts == null || visibleColumnKeys == null || metrics == null) return null;
            try
            {
                var input = new GeometryInput { Facts = facts, VisibleColumnKeys = visibleColumnKeys, Metrics = metrics };
                // The serialized input is passed as a UTF-8 C string; TakeString frees the
                // returned pointer, so it must be called exactly once per engine result.
                var json = TakeString(stratum_report_table_geometry(JsonSerializer.Serialize(input, Opts)));
                if (string.IsNullOrEmpty(json)) return null;
                // A non-JSON or mismatched payload throws here and lands in the catch, so Resolve
                // returns null rather than propagating.
                var layout = JsonSerializer.Deserialize<Layout>(json, Opts);
                // A decodable value is not a valid one: one offset per column is the invariant.
                if (layout == null || layout.ColumnOffsets.Count != layout.ColumnCount + 1) return null;
                return layout;
            }
            catch { return null; }
        }

        /// <summary>
        /// Every distinct text string the renderer measures for these facts — the allow-list
        /// the C# <see cref="ITextMeasurer"/> consults instead of measuring (D-200). Headers
        /// and row labels arrive hard-wrapped at `rowLabelLines`; cell samples are verbatim.
        /// </summary>
        public static MeasuredTextSet MeasuredTexts(ReportGeometryFacts facts, int rowLabelLines)
        {
            // Every failure path returns an empty set instead of null, so callers can enumerate
            // Header, RowLabel and All without a null check.
            if (facts == null) return new MeasuredTextSet();
            try
            {
                var input = new MeasuredTextsInput { Facts = facts, RowLabelLines = rowLabelLines };
                string json = TakeString(stratum_report_table_measured_texts(JsonSerializer.Serialize(input, Opts)));
                if (string.IsNullOrEmpty(json)) return new MeasuredTextSet();
                // A JSON literal null deserializes to null, which is replaced here by an empty
                // set.
                return JsonSerializer.Deserialize<MeasuredTextSet>(json, Opts) ?? new MeasuredTextSet();
            }
            catch { return new MeasuredTextSet(); }
        }

        /// <summary>The distinct strings the renderer measures: header texts, row-label
        /// texts, and the full set.</summary>
        public sealed class MeasuredTextSet
        {
            public List<string> Header { get; set; } = new();
            public List<string> RowLabel { get; set; } = new();
            public List<string> All { get; set; } = new();
        }

        /// <summary>The virtualization window for a scroll offset: exactly the rows and
        /// columns whose aggregate extent intersects the scrolled area (the intersection test
        /// of B1.4, resolved by two <c>coreAlgo</c> calls).</summary>
        public readonly struct Window : System.IEquatable<Window>
        {
            public int RowLowerBound { get; }
            public int RowUpperBound { get; }
            public int ColumnLowerBound { get; }
            public int ColumnUpperBound { get; }
            /// <summary>
            /// Clamped at zero so an inverted or default window counts as empty; CellCount then is
            /// 0 as well.
            /// </summary>
            public int RowCount => System.Math.Max(0, RowUpperBound - RowLowerBound);
            public int ColumnCount => System.Math.Max(0, ColumnUpperBound - ColumnLowerBound);
            /// <summary>
            /// With 10 rows and 5 columns this is 50; the product is in int and is not checked for
            /// overflow.
            /// </summary>
            public int CellCount => RowCount * ColumnCount;
            public Window(int rowLower, int rowUpper, int columnLower, int columnUpper)
            { RowLowerBound = rowLower; RowUpperBound = rowUpper; ColumnLowerBound = columnLower; ColumnUpperBound = columnUpper; }
            public bool Equals(Window other) =>
                RowLowerBound == other.RowLowerBound && RowUpperBound == other.RowUpperBound &&
                ColumnLowerBound == other.ColumnLowerBound && ColumnUpperBound == other.ColumnUpperBound;
            public override bool Equals(object obj) => obj is Window w && Equals(w);
            public override int GetHashCode() => System.HashCode.Combine(RowLowerBound, RowUpperBound, ColumnLowerBound, ColumnUpperBound);
            public static bool operator ==(Window a, Window b) => a.Equals(b);
            public static bool operator !=(Window a, Window b) => !a.Equals(b);
        }

        /// <summary>Compute a viewport's virtualization window through the engine — the same
        /// `coreAlgo` arithmetic RenderBehindEngine measures against. An empty (default)
        /// window when unreachable.</summary>
        public static Window VisibleRange(
            Layout layout, double minX, double maxX, double minY, double maxY,
            int rowOverscan = 4,
            int columnOverscan = 2)
        {
            // default(Window) has all bounds 0, so an unreachable engine gives an empty window
            // rather than drawing everything.
            if (layout == null) return default;
            try
            {
                // Only the widths, heights and row count are sent; offsets and band data are left
                // out, so the engine recomputes the range from the same widths the layout was
                // built from.
                var input = new RangeInput
                {
                    LabelWidths = layout.LabelWidths, DataWidths = layout.DataWidths,
                    RowHeight = layout.RowHeight, HeaderHeight = layout.HeaderHeight, RowCount = layout.RowCount,
                    MinX = minX, MaxX = maxX, MinY = minY, MaxY = maxY,
                    RowOverscan = rowOverscan, ColumnOverscan = columnOverscan,
                };
                var json = TakeString(stratum_report_table_visible_range(JsonSerializer.Serialize(input, Opts)));
                if (string.IsNullOrEmpty(json)) return default;
                var output = JsonSerializer.Deserialize<RangeOutput>(json, Opts);
                if (output == null) return default;
                // The bounds are taken as the engine gives them; RowCount and ColumnCount clamp
                // any inverted pair to zero.
                return new Window(output.RowLowerBound, output.RowUpperBound, output.ColumnLowerBound, output.ColumnUpperBound);
            }
            catch { return default; }
        }

        /// <summary>
        /// Whether either side of a table body is too large to draw in one pass. A deep
        /// panel has many rows; a multi-group denominator has many columns — evaluate the
        /// engine-owned product (`EngineConstants.ReportTableSizingPayload.CellCount`), so
        /// the two sides stay coupled at the threshold. (The header band is always drawn in
        /// full by the two-pass painter, columns or not.)
        /// </summary>
        public static bool ShouldVirtualize(int rows, int visibleDataColumns, int labelColumns)
            => EngineConstants.ReportTableSizingPayload
                   .CellCount(rows, visibleDataColumns + labelColumns)
               > EngineConstants.ReportTableSizing.VirtualizeCellCount;

        // ---- geometry result types (decoded from the engine JSON) -----------------------------

        /// <summary>One header-band run: columns [start, start+count) share a group caption
        /// (D-184 B1.11; the Swift band assignment, `ProteinTable.Band`). An empty run is a
        /// padding segment containing no columns.</summary>
        public sealed class BandSpan
        {
            public int Start { get; set; }
            public int Count { get; set; }
            /// <summary>
            /// Defaults to an empty caption, which also suits a padding run whose Count is 0.
            /// </summary>
            public string Text { get; set; } = "";
        }

        public sealed class Layout
        {
            public List<double> LabelWidths { get; set; } = new();
            public List<double> DataWidths { get; set; } = new();
            public double RowHeight { get; set; }
            public double HeaderHeight { get; set; }
            public double HeaderBandHeight { get; set; }
            public int HeaderBandCount { get; set; }
            // One outer list per band level (two spans today). Serialized by the engine;
            // never `[JsonIgnore]`d, unlike the derived `ColumnCount` (D-197).
            public List<List<BandSpan>> BandSpans { get; set; } = new();
            public int BodyLineCount { get; set; }
            public int HeaderLineCount { get; set; }
            public int RowLabelLineCount { get; set; }
            public int RowCount { get; set; }
            public List<double> ColumnOffsets { get; set; } = new();
            public double TotalWidth { get; set; }
            public double TotalHeight { get; set; }

            /// <summary>
            /// Derived and excluded from JSON so the check in Resolve compares the engine's offsets
            /// against the widths it sent, not against a count it could have written itself.
            /// </summary>
            [JsonIgnore] public int ColumnCount => LabelWidths.Count + DataWidths.Count;
            /// <summary>
            /// Out-of-range indices yield 0 rather than throwing, so a caller drawing past the last
            /// column gets a zero x instead of an exception.
            /// </summary>
            public double X(int i) => i < 0 || i >= ColumnOffsets.Count ? 0 : ColumnOffsets[i];
            /// <summary>
            /// Width comes from the difference of adjacent offsets, not from LabelWidths or
            /// DataWidths; with offsets [0, 80, 200], Width(1) is 120 and Width(2) is 0 because no
            /// offset follows the last column.
            /// </summary>
            public double Width(int i) => i < 0 || i + 1 >= ColumnOffsets.Count ? 0 : ColumnOffsets[i + 1] - ColumnOffsets[i];
            /// <summary>
            /// Row i starts below the header: with HeaderHeight 40 and RowHeight 22, row 3 sits at
            /// 40 + 3 * 22 = 106. No bound check is made, so a negative or past-the-end index still
            /// returns a value.
            /// </summary>
            public double Y(int i) => HeaderHeight + i * RowHeight;
        }

        // ---- renderer wire inputs (the CoreGraphics adapter's vocabulary) ---------------------

        /// <summary>
        /// The engine-owned measurement inputs the renderer assembles from its own styling
        /// (B1.4): paddings, line height, the row-divider width, the p-value-bar allowance and
        /// the header chrome allowance.
        /// </summary>
        public sealed class Metrics
        {
            public double HPadding { get; set; }
            public double VPadding { get; set; }
            public double LineHeight { get; set; }
            public double RowDividerWidth { get; set; }
            public double PValueBarAllowance { get; set; }
            public double HeaderChromeAllowance { get; set; }
            /// <summary>
            /// Both line limits default to 2 so an unset Metrics still sends a usable wrap limit to
            /// the engine.
            /// </summary>
            public int HeaderLines { get; set; } = 2;   // ReportTableGeometry.headerLines (D-184)
            public int RowLabelLines { get; set; } = 2; // ReportTableGeometry.rowLabelLines (D-184)
            public Dictionary<string, double> HeaderWidths { get; set; } = new();
            /// <summary>
            /// Unlike HeaderWidths this has no initializer, so it stays null unless set; with the
            /// Never ignore condition it is then sent as an explicit JSON null.
            /// </summary>
            public Dictionary<string, double> RowLabelWidths { get; set; }
            /// Metric-header-band geometry (D-184 B1.11): device width of one monospaced
            /// character (`NSAttributedString(.monospacedSystemFont(ofSize:12)).size().width/8`).
            public double MonospacedAdvance { get; set; }
            /// 0.1 pt rounding slack the engine adds before dividing (C#/Swift use 0.1).
            public double WidthSlack { get; set; }
        }

        private sealed class GeometryInput
        {
            /// <summary>
            /// The initializers only matter for a default-constructed input; Resolve always
            /// replaces all three with non-null arguments.
            /// </summary>
            public ReportGeometryFacts Facts { get; set; } = new();
            public List<string> VisibleColumnKeys { get; set; } = new();
            public Metrics Metrics { get; set; } = new();
        }


        private sealed class RangeInput
        {
            public List<double> LabelWidths { get; set; } = new();
            public List<double> DataWidths { get; set; } = new();
            public double RowHeight { get; set; }
            public double HeaderHeight { get; set; }
            public int RowCount { get; set; }
            public double MinX { get; set; }
            public double MaxX { get; set; }
            public double MinY { get; set; }
            public double MaxY { get; set; }
            public int RowOverscan { get; set; }
            public int ColumnOverscan { get; set; }
        }

        private sealed class RangeOutput
        {
            public int RowLowerBound { get; set; }
            public int RowUpperBound { get; set; }
            public int ColumnLowerBound { get; set; }
            public int ColumnUpperBound { get; set; }
        }

        private sealed class MeasuredTextsInput
        {
            public ReportGeometryFacts Facts { get; set; } = new();
            /// <summary>
            /// Sent as given; MeasuredTexts does not check that it matches Metrics.RowLabelLines
            /// used for the layout, so mismatched values measure texts wrapped differently from
            /// those drawn.
            /// </summary>
            public int RowLabelLines { get; set; }
        }

        // ---- vectorized row-label composition (D-203) -----------------------------------------
        // The drawn per-row captions: marker parsing, word join, hard wrapping and the <= 2
        // display lines of `ProteinTable.Layout.drawnLabel`, composed by the engine off the
        // ask-each-time path (facts v3). The per-line widths the renderer derives from the
        // returned texts stay on its measurer.

        /// <summary>One raw label: its bold markers are parsed engine-side; the gutter override
        /// is `ProteinTable.Layout.gutterWidth` (null out of the detail panel).</summary>
        private sealed class DrawnLabelInput
        {
            public string Text { get; set; } = "";
            /// <summary>
            /// Nullable so an absent override is serialized as an explicit null under the Never
            /// ignore condition rather than as 0.
            /// </summary>
            public double? GutterWidth { get; set; }
        }

        private sealed class DrawnRowLabelsInput
        {
            public List<DrawnLabelInput> Labels { get; set; } = new();
            public double HPadding { get; set; }
            public double LineHeight { get; set; }
            public int RowLabelLines { get; set; }
            public Dictionary<string, double> Widths { get; set; } = new();
        }
    }
}
