/*
 * Exposes the engine's UI constants, layout rules and picker vocabularies to the Windows host by
 * calling the native StratumBridge library. Most values come from one JSON payload that Load
 * fetches, validates and deserializes on first use through a Lazy. Public properties read that
 * payload and convert its disk-shaped colors to Rgba. Other entry points return their own JSON or
 * comma-separated strings, which are parsed per call, kept in a static field, or cached per key
 * (picker vocabularies, and hint metrics for the last scale). Each reader copies the returned
 * native text into a managed string before handing the buffer back to stratum_string_free.
 * Required data that is absent or unusable raises EngineConstantsUnavailableException, while the
 * marker, data menu, availability, seed and command lookups fall back to empty results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native
{
    // The numeric twin of Models/UIConstants.swift. Swift forwards the actual
    // constants: the bridge exports stratum_ui_constants_json from the same
    // UIConstants.swift the engine carries, and every static here reads it
    // through here (C7).
    public static partial class EngineConstants
    {
        /// <summary>
        /// Library name that every DllImport below binds to. The runtime loads it when the first
        /// extern here is called, so a missing library or entry point surfaces as an exception at
        /// that call; this is why the readers wrap their first bridge call in try/catch.
        /// </summary>
        private const string Dll = "StratumBridge";
        /// <summary>
        /// Cache for DefaultMissingMarkers. Null means not read yet. Any non-null result, including
        /// an empty array, is kept for the life of the process, so the bridge is asked again only
        /// while the field is null.
        /// </summary>
        private static IReadOnlyList<string> _markers;
        /// <summary>
        /// Cache for DataMenu, filled by ReadDataMenu on first access. An empty result is kept as
        /// well, so a NULL reply is not retried.
        /// </summary>
        private static IReadOnlyList<List<DataMenuEntry>> _dataMenu;
        /// <summary>
        /// Holds the first ChooserLayout payload that passed validation. It stays null after a
        /// failed read, so the next call goes back to the bridge.
        /// </summary>
        private static ChooserLayoutPayload _chooserLayout;
        /// <summary>
        /// The last HintMetrics result paired with the scale it was read for. The field is volatile
        /// and the pair lives in one immutable record, so a reader never sees a scale from one
        /// write and metrics from another.
        /// </summary>
        private static volatile HintMetricsCache _hintMetrics;

        /// <summary>
        /// Returns a UTF-8 JSON buffer holding the whole constants payload. Only Load calls it, and
        /// the Loaded Lazy makes that happen once per process.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr stratum_ui_constants_json();


        /// <summary>
        /// Releases a string buffer the bridge returned. Each reader copies the text with
        /// Marshal.PtrToStringUTF8 first and frees in a finally block, so the buffer is released
        /// even when the copy throws, and it is never read after release.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern void stratum_string_free(IntPtr ptr);

        /// <summary>
        /// Every int except columnCount is a 0/1 flag. DataMenuAvailability converts its bools to
        /// these flags and parses the JSON object that comes back.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_data_menu_availability_json(
            int hasFocusedGrid,
            int columnCount,
            int hasColumnIdentifiers,
            int canRebuild);

        /// <summary>
        /// LPUTF8Str passes the managed strings as null-terminated UTF-8. The reply is a
        /// comma-separated list of indices, which DataRoutineSeed parses.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_data_routine_seed(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string command,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string selectionCsv,
            int cursor);

        /// <summary>
        /// Returns a comma-separated command list, which NavigatorRowMenuCommands splits into a
        /// set.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_navigator_row_menu_commands();

        /// <summary>
        /// A JSON array of strings, read once by the _anovaFamily Lazy.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_anova_family_json();


        /// <summary>
        /// A JSON array of arrays, read by ReadDataMenu into nested lists.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_data_menu_json();

        /// <summary>
        /// Returns the scope name as UTF-8 text, with wholeFile sent as 0 or 1. ColumnApplyScope
        /// wraps it and supplies the fallback name.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_column_apply_scope(int targetCount, int columnCount, int wholeFile);

        /// <summary>
        /// A nonzero result means yes. The last two ints are 0/1 flags converted from bools by
        /// ColumnApplySuggestsWholeFile.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern int stratum_column_apply_suggests_whole_file(int targetCount, int columnCount, int wholeFile, int offersWholeFile);

        /// <summary>
        /// A JSON string array of missing-value markers, read by ReadMarkers.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_import_default_missing_markers();

        /// <summary>
        /// Metrics for one display scale. HintMetrics keeps only the result for the most recent
        /// scale.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_hint_metrics_json(double scale);

        /// <summary>
        /// Guide Me spacing as JSON. ChooserLayout validates it and caches it.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_chooser_layout_json();

        /// <summary>
        /// A JSON object with before, link and after runs, read through ReadInlineLinkSentence.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_explore_banner_sentence_json();

        /// <summary>
        /// The same sentence shape as the Explore banner, here for the trial-ended banner.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_trial_ended_banner_sentence_json();

        /// <summary>
        /// vocabulary is one of the Picker names. The reply is a JSON array of objects, each with a
        /// raw value and a label.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_picker_choices_json([MarshalAs(UnmanagedType.LPUTF8Str)] string vocabulary);

        /// <summary>
        /// Takes the work-area rectangle and a 0/1 rail flag, and returns a frame as JSON that
        /// WindowTargetFrame parses into a WindowFrame.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_window_target_frame_json(double workX, double workY, double workWidth, double workHeight, int railDocked);

        /// <summary>
        /// Takes the same work-area inputs as the target frame but no rail flag, for the first-run
        /// window.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr stratum_first_run_window_frame_json(
            double workX, double workY, double workWidth, double workHeight);

        /// <summary>
        /// Bound publicly with no wrapper. screen crosses as a one-byte bool because of
        /// UnmanagedType.I1. The three results arrive through out parameters, and significant is an
        /// int flag rather than a bool.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_pvalue_glyph", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PValueGlyph(double p, double alpha, [MarshalAs(UnmanagedType.I1)] bool screen, out double fraction, out double thresholdFraction, out int significant);

        /// <summary>
        /// hasTitle and bodyIsMontage are int flags. The side, top and bottom margins come back
        /// through out parameters.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_print_page_margins", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PrintPageMargins(int hasTitle, int bodyIsMontage, out double side, out double top, out double bottom);

        /// <summary>
        /// Given the canvas size, the paper size and the montage flag, the engine writes the design
        /// width and height to the out parameters.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_print_design_canvas", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PrintDesignCanvas(double canvasWidth, double canvasHeight, double paperWidth, double paperHeight, int bodyIsMontage, out double width, out double height);

        /// <summary>
        /// The engine's fitted column width, computed from the widest cell text and the header text
        /// width.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_column_fitted_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ColumnFittedWidth(double maxCellTextWidth, double maxHeaderTextWidth);

        /// <summary>
        /// Private int form. The engine answers nonzero for an accepted width, and
        /// HistogramAcceptsBinWidth turns that into a bool.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_histogram_accepts_bin_width", CallingConvention = CallingConvention.Cdecl)]
        static extern int HistogramAcceptsBinWidthNative(double width);

        /// <summary>
        /// Private int form, wrapped by ControlChartAcceptsKSigma.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_controlchart_accepts_k_sigma", CallingConvention = CallingConvention.Cdecl)]
        static extern int ControlChartAcceptsKSigmaNative(double k);

        /// <summary>
        /// The smallest moving-range span the engine allows. Together with MovingRangeSpanMax it
        /// gives the inclusive span range.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_moving_range_span_min", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MovingRangeSpanMin();

        /// <summary>
        /// The largest moving-range span the engine allows.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_moving_range_span_max", CallingConvention = CallingConvention.Cdecl)]
        public static extern int MovingRangeSpanMax();

        /// <summary>
        /// The k-sigma value the engine actually uses for an entered k.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_controlchart_resolved_k_sigma", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ControlChartResolvedKSigma(double k);

        /// <summary>
        /// Private int form, wrapped by ControlChartAcceptsCustomSigma.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_controlchart_accepts_custom_sigma", CallingConvention = CallingConvention.Cdecl)]
        static extern int ControlChartAcceptsCustomSigmaNative(double v);

        /// <summary>
        /// A histogram's resolved bin width for an entered width, as the engine
        /// resolves it.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_histogram_resolved_bin_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern double HistogramResolvedBinWidth(double width);

        // Six engine values read straight from the bridge.
        [DllImport(Dll, EntryPoint = "stratum_band_row_height", CallingConvention = CallingConvention.Cdecl)]
        public static extern double BandRowHeight(int lines, double @base, double lineHeight);

        /// <summary>
        /// The number of header lines for a column, computed from the header's unwrapped width, its
        /// wrapped line count, the column width and the padding.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_header_lines", CallingConvention = CallingConvention.Cdecl)]
        public static extern int HeaderLines(double unwrappedTextWidth, int wrappedLineCount, double columnWidth, double padding);

        /// <summary>
        /// The engine's header padding. It takes no arguments.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_header_padding", CallingConvention = CallingConvention.Cdecl)]
        public static extern double HeaderPadding();

        /// <summary>
        /// The cap on row label width for a given line height.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_row_label_max_width", CallingConvention = CallingConvention.Cdecl)]
        public static extern double RowLabelMaxWidth(double lineHeight);

        /// <summary>
        /// The largest test fraction the engine allows next to a given validation fraction.
        /// ValidationMaxValidationFraction is its mirror.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_validation_max_test_fraction", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ValidationMaxTestFraction(double validation);

        /// <summary>
        /// The largest validation fraction the engine allows next to a given test fraction.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_validation_max_validation_fraction", CallingConvention = CallingConvention.Cdecl)]
        public static extern double ValidationMaxValidationFraction(double test);

        /// <summary>
        /// The cap on options panel height for a given display height.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_options_panel_max_height", CallingConvention = CallingConvention.Cdecl)]
        public static extern double OptionsPanelMaxHeight(double displayHeight);

        /// <summary>Whether a histogram's explicit bin width is accepted by the engine.</summary>
        public static bool HistogramAcceptsBinWidth(double width) => HistogramAcceptsBinWidthNative(width) != 0;

        /// <summary>Whether a control chart's k-sigma limit is accepted by the engine.</summary>
        public static bool ControlChartAcceptsKSigma(double k) => ControlChartAcceptsKSigmaNative(k) != 0;

        /// <summary>Whether a control chart's stated standard deviation is accepted by the engine.</summary>
        public static bool ControlChartAcceptsCustomSigma(double v) => ControlChartAcceptsCustomSigmaNative(v) != 0;

        /// <summary>
        /// C13 viii: the held-out pane's finish enablement — the engine law,
        /// HoldOutValidationProcedure.finishEnabled(source:fractionsInvalid:).
        /// The flags, in order: Finish / stratify / early stopping / save column /
        /// save column PENDING (false on a host that never prepares).
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_held_out_controls_enablement(
            IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string column,
            double validation, double test);

        /// <summary>
        /// Prepares a fallback job for the held-out pane and returns its pointer.
        /// HeldOutFallBackRun and HeldOutFallBackFree both take that pointer.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_held_out_fallback_prepare", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr HeldOutFallBackPrepare(
            IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, double validation, double test);

        /// <summary>
        /// Runs a job pointer obtained from HeldOutFallBackPrepare.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_held_out_fallback_run", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void HeldOutFallBackRun(IntPtr job);

        /// <summary>
        /// Releases a job pointer obtained from HeldOutFallBackPrepare.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_held_out_fallback_free", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void HeldOutFallBackFree(IntPtr job);

        /// <summary>
        /// One bool for each flag bit that stratum_held_out_controls_enablement returns.
        /// SaveColumnPending defaults to false when the struct is built without it.
        /// </summary>
        public readonly record struct HeldOutEnablement(
            bool Fractions, bool Stratify, bool EarlyStopping, bool SaveColumn, bool SaveColumnPending = false);

        /// <summary>
        /// Turns the engine's bit mask into named flags.
        /// </summary>
        public static HeldOutEnablement HeldOutControlsEnablement(IntPtr handle, string id, string column, double validation, double test)
        {
            // A null id or column is sent as "", so the UTF-8 marshaler always receives a string.
            int flags = stratum_held_out_controls_enablement(handle, id ?? "", column ?? "", validation, test);
            // Bit 1 sets Fractions, 2 sets Stratify, 4 sets EarlyStopping, 8 sets SaveColumn and
            // 16 sets SaveColumnPending. Higher bits are ignored. For example, flags 13 (1+4+8)
            // makes Fractions, EarlyStopping and SaveColumn true, and Stratify and
            // SaveColumnPending false.
            return new HeldOutEnablement((flags & 1) != 0, (flags & 2) != 0, (flags & 4) != 0, (flags & 8) != 0, (flags & 16) != 0);
        }

        /// <summary>
        /// C13 vii (B7): the host renders the header text it is given, so the
        /// engine's balanced wrap — ReportTableLayout.balancedWrap — must be
        /// explicit. One call for every layout.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr stratum_wrap_for_header([MarshalAs(UnmanagedType.LPUTF8Str)] string text, int lines);

        /// <summary>
        /// Returns the engine's wrapped header text, or the input unchanged when the bridge gives
        /// nothing back.
        /// </summary>
        public static string WrapForHeader(string text, int lines)
        {
            // Null or empty text never reaches the bridge. Null returns "" and "" returns "".
            if (string.IsNullOrEmpty(text)) return text ?? "";
            var p = stratum_wrap_for_header(text, lines);
            // A NULL reply leaves the header unwrapped instead of failing.
            if (p == IntPtr.Zero) return text;
            // Copies the text before freeing the buffer. A null copy also falls back to the
            // original text.
            try { return Marshal.PtrToStringUTF8(p) ?? text; }
            finally { stratum_string_free(p); }
        }

        // C13 viii (B7): the column-transformation target choice — the ENGINE's own
        // switch (ColumnTransformSheet.targetLabel), not the host's reconstruction.
        public static string ColumnApplyScope(int targetCount, int columnCount, bool wholeFile)
        {
            // The wholeFile bool crosses as 0 or 1.
            IntPtr p = stratum_column_apply_scope(targetCount, columnCount, wholeFile ? 1 : 0);
            // A NULL reply and a null copy both fall back to "someColumns", so this method never
            // returns null.
            if (p == IntPtr.Zero) return "someColumns";
            try { return Marshal.PtrToStringUTF8(p) ?? "someColumns"; }
            finally { stratum_string_free(p); }
        }

        // Whether the engine suggests widening the target to the whole file.
        public static bool ColumnApplySuggestsWholeFile(int targetCount, int columnCount, bool wholeFile, bool offersWholeFile) =>
            stratum_column_apply_suggests_whole_file(
                targetCount, columnCount, wholeFile ? 1 : 0, offersWholeFile ? 1 : 0) != 0;

        // MARK: Constant loading

        private static readonly JsonSerializerOptions ReadOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// The constants payload, built by Load on first access. A Lazy&lt;T&gt; with a factory
        /// uses thread-safe execution-and-publication mode, so Load runs once even when the first
        /// reads are concurrent. If Load throws, the exception is cached and every later access
        /// rethrows it.
        /// </summary>
        private static readonly Lazy<Payload> Loaded = new Lazy<Payload>(Load);
        /// <summary>
        /// Converts the payload's colors to Rgba once, keeping payload order. Load has already
        /// rejected an empty palette, so this list always has at least one color.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Rgba>> PaletteCache = new Lazy<IReadOnlyList<Rgba>>(() =>
        {
            var values = new List<Rgba>();
            // Touching Loaded here means the first Palette read also runs Load and its validation.
            foreach (var entry in Loaded.Value.Palette)
            {
                values.Add(entry.ToRgba());
            }
            return values;
        });
        /// <summary>
        /// Converts the chrome colors to Rgba on the first Chrome access and shares that one result
        /// afterwards.
        /// </summary>
        private static readonly Lazy<ChromePayload> ChromeCache = new Lazy<ChromePayload>(() => Loaded.Value.Chrome.ToPayload());
        /// <summary>
        /// The ANOVA family list is read once from its own bridge entry point rather than from the
        /// main payload.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<string>> _anovaFamily = new Lazy<IReadOnlyList<string>>(() =>
        {
            var p = stratum_anova_family_json();
            // Unlike the other readers, a NULL reply here raises InvalidOperationException. Lazy
            // caches that exception, so every later AnovaFamily read throws it again.
            if (p == IntPtr.Zero) throw new InvalidOperationException("stratum_anova_family_json returned NULL");
            string s;
            try { s = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            // A null copy is parsed as "[]", and a JSON null becomes an empty list. ReadOptions is
            // not passed, because a plain string array has no property names to match.
            return JsonSerializer.Deserialize<List<string>>(s ?? "[]") ?? new List<string>();
        });

        /// <summary>
        /// Fetches, copies and validates the main payload. Every failure path raises
        /// EngineConstantsUnavailableException.
        /// </summary>
        private static Payload Load()
        {
            IntPtr p;
            // The first bridge call is where a missing library or entry point appears. That
            // exception is wrapped here and kept as the inner cause.
            try { p = stratum_ui_constants_json(); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so the engine's UI constants are unreadable. Build it (`swift build` in Windows/Bridge) or place StratumBridge.dll beside the executable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_ui_constants_json returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            // ReadOptions matches property names case-insensitively, so camelCase keys bind to
            // these PascalCase properties.
            var payload = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<Payload>(json, ReadOptions);
            // An empty palette or an empty dock table rejects the whole payload, and PaletteAt's
            // modulo depends on the palette check. Other sections are not checked and keep their
            // initializers when absent.
            if (payload == null || payload.Palette.Count == 0 || payload.Docks.Count == 0)
                throw new EngineConstantsUnavailableException("stratum_ui_constants_json returned an unusable payload: " + json);
            return payload;
        }

        /// <summary>
        /// Limits and Ask return the payload's own objects, so every read sees the same instance.
        /// </summary>
        public static LimitsPayload Limits => Loaded.Value.Limits;
        public static AskPayload Ask => Loaded.Value.Ask;

        // A chart canvas size per aspect, falling back to the document canvas.
        public static (float, float) ChartCanvas(string aspect)
        {
            // Tries the requested aspect first, then "document", and throws only when both are
            // absent. For example, a missing "controlChart" entry falls back to the document
            // canvas size.
            var canvases = Loaded.Value.ChartCanvases;
            if (!canvases.TryGetValue(aspect, out var canvas) && !canvases.TryGetValue("document", out canvas))
                throw new EngineConstantsUnavailableException(
                    "stratum_ui_constants_json carried no chart canvas for '" + aspect + "' and no 'document' fallback.");
            // Canvas sizes are stored as double and narrowed to float here.
            return ((float)canvas.Width, (float)canvas.Height);
        }

        /// <summary>
        /// Direct payload sections. Reading any of them triggers Load on first use.
        /// </summary>
        public static GalleryGridPayload GalleryGrid => Loaded.Value.GalleryGrid;
        public static PrintFigurePayload PrintFigure => Loaded.Value.PrintFigure;
        public static double DatasheetDefaultColumnWidth => Loaded.Value.DatasheetDefaultColumnWidth;
        public static int RecentDocuments => Loaded.Value.RecentDocuments;

        /// <summary>
        /// Builds a new RowMarkPayload on each read, converting the stored color and tint to Rgba.
        /// </summary>
        public static RowMarkPayload RowMark
        {
            get
            {
                var mark = Loaded.Value.RowMark;
                return new RowMarkPayload(mark.Color.ToRgba(), mark.Tint.ToRgba(), mark.GutterWidth, mark.DotDiameter);
            }
        }

        public static RowStyleJson RowStyle => Loaded.Value.RowStyle;

        /// <summary>
        /// The italic open and close marks, in that order, which ApaPlain strips from text.
        /// </summary>
        public static (string, string) ApaItalicMarks
        {
            get
            {
                var marks = Loaded.Value.ApaItalicMarks;
                // Exactly two non-empty marks are required. ApaPlain passes each mark to
                // string.Replace, which throws on an empty search string, so a blank or short list
                // is reported here instead.
                if (marks.Count != 2 || marks[0].Length == 0 || marks[1].Length == 0)
                    throw new EngineConstantsUnavailableException(
                        "stratum_ui_constants_json carries no apaItalicMarks — rebuild StratumBridge.");
                return (marks[0], marks[1]);
            }
        }

        /// <summary>
        /// Returns the tint alpha first and the gutter alpha second.
        /// </summary>
        public static (double, double) RowSelection =>
            (Loaded.Value.RowSelection.TintAlpha, Loaded.Value.RowSelection.GutterAlpha);

        /// <summary>
        /// Converted to a new Rgba on each read.
        /// </summary>
        public static Rgba OtherColor => Loaded.Value.OtherColor.ToRgba();
        public static double DefaultAlpha => Loaded.Value.DefaultAlpha;
        public static double PValueMaxLog => Loaded.Value.PValueMaxLog;
        public static double PValueBarWidth => Loaded.Value.PValueBarWidth;
        public static ReportTableSizingPayload ReportTableSizing => Loaded.Value.ReportTableSizing;
        public static ScatterMatrixPayload ScatterMatrix => Loaded.Value.ScatterMatrix;

        /// <summary>
        /// The settle delays are stored in milliseconds and exposed as TimeSpan. For example, 250
        /// becomes a quarter of a second.
        /// </summary>
        public static TimeSpan ContentSettle => TimeSpan.FromMilliseconds(Loaded.Value.ContentSettleMs);
        public static TimeSpan ThumbnailSettle => TimeSpan.FromMilliseconds(Loaded.Value.ThumbnailSettleMs);
        public static TimeSpan InputSettle => TimeSpan.FromMilliseconds(Loaded.Value.InputSettleMs);

        // Unknown annotation kinds fall to true.
        public static bool AnnotationHasWidth(string kind) =>
            !Loaded.Value.AnnotationControls.TryGetValue(kind, out var controls) || controls.HasWidth;

        /// <summary>
        /// Uses the same rule as AnnotationHasWidth: an unknown kind reads true, and a known kind
        /// reads its HasDash flag.
        /// </summary>
        public static bool AnnotationHasDash(string kind) =>
            !Loaded.Value.AnnotationControls.TryGetValue(kind, out var controls) || controls.HasDash;

        /// <summary>
        /// The typed confidence-level bounds, low first.
        /// </summary>
        public static (double, double) ConfidenceLevelTypedRange
        {
            get
            {
                var range = Loaded.Value.ConfidenceLevelTypedRange;
                // A null list, or one whose length is not two, returns (50, 99.99) instead of
                // throwing.
                if (range == null || range.Count != 2) return (50d, 99.99);
                return (range[0], range[1]);
            }
        }

        /// <summary>
        /// Looks up the mode's raw value first, then the role. If either key is missing the result
        /// is an empty array; otherwise it is the list stored in the payload.
        /// </summary>
        public static IReadOnlyList<string> ExcludedRoles(string modeRawValue, string role)
        {
            if (!Loaded.Value.ChartRoleExclusions.TryGetValue(modeRawValue, out var roles)
                || !roles.TryGetValue(role, out var excluded))
                return Array.Empty<string>();
            return excluded;
        }

        /// <summary>
        /// Reads through ReadMarkers on first access and keeps whatever that returns.
        /// </summary>
        public static IReadOnlyList<string> DefaultMissingMarkers => _markers ?? (_markers = ReadMarkers());

        private static IReadOnlyList<string> ReadMarkers()
        {
            // A NULL reply means no markers rather than an error. A missing library still throws
            // from the call itself, since this call is not wrapped.
            IntPtr p = stratum_import_default_missing_markers();
            if (p == IntPtr.Zero) return Array.Empty<string>();
            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
            // A JSON null also becomes an empty array.
            return JsonSerializer.Deserialize<string[]>(json, ReadOptions) ?? Array.Empty<string>();
        }

        /// <summary>
        /// The outer list keeps engine order, and each inner list is read as DataMenuEntry values.
        /// </summary>
        public static IReadOnlyList<List<DataMenuEntry>> DataMenu => _dataMenu ?? (_dataMenu = ReadDataMenu());

        private static IReadOnlyList<List<DataMenuEntry>> ReadDataMenu()
        {
            IntPtr p = stratum_data_menu_json();
            // A NULL or empty reply becomes an empty outer list, and that empty list is cached
            // like any other result.
            if (p == IntPtr.Zero) return Array.Empty<List<DataMenuEntry>>();
            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            if (string.IsNullOrEmpty(json)) return Array.Empty<List<DataMenuEntry>>();
            return JsonSerializer.Deserialize<List<List<DataMenuEntry>>>(json, ReadOptions)
                ?? new List<List<DataMenuEntry>>();
        }

        /// <summary>
        /// Not cached. Each call asks the engine with the current grid state and returns a map from
        /// string keys to enabled flags. canRebuild defaults to false.
        /// </summary>
        public static IReadOnlyDictionary<string, bool> DataMenuAvailability(
            bool hasFocusedGrid, int columnCount, bool hasColumnIdentifiers, bool canRebuild = false)
        {
            IntPtr p = stratum_data_menu_availability_json(
                hasFocusedGrid ? 1 : 0, columnCount, hasColumnIdentifiers ? 1 : 0, canRebuild ? 1 : 0);
            // A NULL or empty reply returns an empty map, so every key lookup misses.
            if (p == IntPtr.Zero) return new Dictionary<string, bool>();
            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            if (string.IsNullOrEmpty(json)) return new Dictionary<string, bool>();
            return JsonSerializer.Deserialize<Dictionary<string, bool>>(json, ReadOptions)
                ?? new Dictionary<string, bool>();
        }

        /// <summary>
        /// Sends the selection as comma-separated text and parses the engine's reply into a new
        /// list of indices.
        /// </summary>
        public static List<int> DataRoutineSeed(string command, IEnumerable<int> selection, int cursor)
        {
            var seed = new List<int>();
            // A selection of [3, 5, 8] is sent as "3,5,8", and an empty selection is sent as "".
            IntPtr p = stratum_data_routine_seed(command, string.Join(",", selection), cursor);
            if (p == IntPtr.Zero) return seed;
            string csv;
            try { csv = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            var invariant = CultureInfo.InvariantCulture;
            // Empty entries are dropped and entries that do not parse are skipped, using the
            // invariant culture. For example, the reply "2,,x,7" yields [2, 7].
            foreach (var part in (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (int.TryParse(part, NumberStyles.Integer, invariant, out int index)) seed.Add(index);
            }
            return seed;
        }

        /// <summary>
        /// Reading this triggers the _anovaFamily Lazy, including its cached failure.
        /// </summary>
        public static IReadOnlyList<string> AnovaFamily => _anovaFamily.Value;

        /// <summary>
        /// Builds a new set on each call. Duplicates in the reply collapse, and lookups use the
        /// default case-sensitive string comparer.
        /// </summary>
        public static HashSet<string> NavigatorRowMenuCommands()
        {
            IntPtr p = stratum_navigator_row_menu_commands();
            if (p == IntPtr.Zero) return new HashSet<string>();
            string csv;
            try { csv = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            return new HashSet<string>((csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Returns the cached layout if there is one; otherwise it reads, validates and caches a
        /// new one.
        /// </summary>
        public static ChooserLayoutPayload ChooserLayout()
        {
            if (_chooserLayout != null) return _chooserLayout;
            IntPtr p;
            try { p = stratum_chooser_layout_json(); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so Guide Me's spacing is unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_chooser_layout_json returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            var layout = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ChooserLayoutPayload>(json, ReadOptions);
            // A gutter of zero or less marks the payload unusable. The other spacings are accepted
            // as sent.
            if (layout == null || layout.Gutter <= 0d)
                throw new EngineConstantsUnavailableException("stratum_chooser_layout_json returned an unusable payload: " + json);
            // The layout is cached only after it passes validation, so a failure leaves the field
            // null and the next call retries.
            _chooserLayout = layout;
            return layout;
        }

        /// <summary>
        /// A one-slot cache keyed by exact double equality on scale.
        /// </summary>
        public static HintMetricsPayload HintMetrics(double scale)
        {
            // Reads the volatile field once, so the scale check and the returned value come from
            // the same record.
            var cached = _hintMetrics;
            // Asking for 1.0, then 1.5, then 1.0 calls the bridge three times, because only the
            // most recent scale is kept.
            if (cached != null && cached.Scale == scale) return cached.Value;
            IntPtr p;
            try { p = stratum_hint_metrics_json(scale); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so the hints overlay's metrics are unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_hint_metrics_json returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            var metrics = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<HintMetricsPayload>(json, ReadOptions);
            // BadgeDiameter must be positive; BadgeRadius is derived from it.
            if (metrics == null || metrics.BadgeDiameter <= 0d)
                throw new EngineConstantsUnavailableException("stratum_hint_metrics_json returned an unusable payload: " + json);
            // Replaces the cache with a new record holding both the scale and the metrics.
            _hintMetrics = new HintMetricsCache(scale, metrics);
            return metrics;
        }

        /// <summary>
        /// Not cached. Each call asks the engine for a frame for the given work area, with
        /// railDocked sent as 0 or 1.
        /// </summary>
        public static WindowFrame WindowTargetFrame(double workX, double workY, double workWidth, double workHeight, bool railDocked = false)
        {
            IntPtr p;
            try { p = stratum_window_target_frame_json(workX, workY, workWidth, workHeight, railDocked ? 1 : 0); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so the window's opening size is unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_window_target_frame_json returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            var frame = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<WindowFrame>(json, ReadOptions);
            // The object cast forces a plain reference null check, whatever equality operators
            // WindowFrame defines. A frame whose width or height is zero or less is rejected.
            if ((object)frame == null || frame.Width <= 0d || frame.Height <= 0d)
                throw new EngineConstantsUnavailableException("stratum_window_target_frame_json returned an unusable payload: " + json);
            return frame;
        }

        /// <summary>
        /// Follows the same read and checks as WindowTargetFrame, for the first-run window and
        /// without the rail flag.
        /// </summary>
        public static WindowFrame FirstRunWindowFrame(double workX, double workY, double workWidth, double workHeight)
        {
            IntPtr p;
            try { p = stratum_first_run_window_frame_json(workX, workY, workWidth, workHeight); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so the first-run window's opening size is unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_first_run_window_frame_json returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            var frame = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<WindowFrame>(json, ReadOptions);
            if ((object)frame == null || frame.Width <= 0d || frame.Height <= 0d)
                throw new EngineConstantsUnavailableException("stratum_first_run_window_frame_json returned an unusable payload: " + json);
            return frame;
        }

        // One list per engine vocabulary, fetched from stratum_picker_choices_json
        // and cached per vocabulary.
        private sealed class PickerChoiceJson { public string Raw { get; set; } = ""; public string Label { get; set; } = ""; }

        // The group-size grid's small-group percentages, read from the
        // groupSmallThreshold vocabulary's raw values.
        public static List<double> GroupSmallPercents =>
            PickerChoices(Picker.GroupSmallThreshold)
                .Select(c => double.Parse(c.Raw.TrimEnd('%'), CultureInfo.InvariantCulture))
                .ToList();

        /// <summary>
        /// Lock object that serializes every read and write of PickerCache.
        /// </summary>
        private static readonly object PickerGate = new object();
        /// <summary>
        /// Maps a vocabulary name to its choices. An entry is added on the first successful load
        /// and is never removed.
        /// </summary>
        private static readonly Dictionary<string, IReadOnlyList<LocalizedChoice>> PickerCache
            = new Dictionary<string, IReadOnlyList<LocalizedChoice>>();
        /// <summary>A vocabulary's choices in the engine's order, read once and then cached.</summary>
        public static IReadOnlyList<LocalizedChoice> PickerChoices(string vocabulary)
        {
            // The load runs inside the lock, so a first request for one vocabulary holds up
            // requests for every other vocabulary until the bridge answers.
            lock (PickerGate)
            {
                // A load that throws leaves no entry behind, so the next request tries again.
                if (!PickerCache.TryGetValue(vocabulary, out var choices))
                    PickerCache[vocabulary] = choices = LoadPickerChoices(vocabulary);
                return choices;
            }
        }
        /// <summary>A vocabulary's raw values and labels from stratum_picker_choices_json.</summary>
        private static IReadOnlyList<LocalizedChoice> LoadPickerChoices(string vocabulary)
        {
            IntPtr p;
            try { p = stratum_picker_choices_json(vocabulary); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so the picker choices are unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException("stratum_picker_choices_json returned NULL.");
            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }
            // A JSON null or empty text is unusable. An empty array is accepted, and PickerChoices
            // then caches it as an empty vocabulary.
            var list = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<List<PickerChoiceJson>>(json, ReadOptions);
            if (list == null)
                throw new EngineConstantsUnavailableException("stratum_picker_choices_json returned an unusable payload: " + json);
            // Choices keep the engine's order. A missing raw or label key arrives as "" because of
            // PickerChoiceJson's initializers.
            return list.Select(c => new LocalizedChoice(c.Raw, c.Label)).ToList();
        }
        /// <summary>APA text without its italic marks, as it prints.</summary>
        public static string ApaPlain(string text, (string Open, string Close) marks)
            => text.Replace(marks.Open, "").Replace(marks.Close, "");
        /// <summary>
        /// Skips PickerCache and does not update it, so each call reaches the bridge and the cached
        /// copy stays as it was.
        /// </summary>
        public static IReadOnlyList<LocalizedChoice> PickerChoicesLive(string vocabulary)
            => LoadPickerChoices(vocabulary);
        /// <summary>
        /// Returns the labels in engine order, in a new list on each call.
        /// </summary>
        public static List<string> PickerLabels(string vocabulary)
        {
            var choices = PickerChoices(vocabulary);
            var labels = new List<string>(choices.Count);
            foreach (var c in choices) labels.Add(c.Label);
            return labels;
        }
        /// <summary>
        /// Matches the raw value ordinally, returns the first match, and returns -1 when there is
        /// none.
        /// </summary>
        public static int PickerIndex(string vocabulary, string raw)
        {
            var choices = PickerChoices(vocabulary);
            for (int i = 0; i < choices.Count; i++)
                if (choices[i].Raw == raw) return i;
            return -1;
        }

        // Named lookups for the bin rule's user-count and user-width rows.
        public static int HistBinRuleUserCount => PickerIndex(Picker.HistBinRule, "# Bins");
        /// <summary>
        /// Returns -1 when the vocabulary has no "Bin Width" row, just as HistBinRuleUserCount does
        /// for "# Bins".
        /// </summary>
        public static int HistBinRuleUserWidth => PickerIndex(Picker.HistBinRule, "Bin Width");

        // A vocabulary's label for its raw value.
        public static string PickerLabel(string vocabulary, string raw)
        {
            // Scans the cached choices in order and returns null when the raw value is absent.
            foreach (var c in PickerChoices(vocabulary))
                if (c.Raw == raw) return c.Label;
            return null;
        }

        // MARK: Banner sentences

        // The ENGINE supplies the sentence (the banner markup's runs, translated
        // once, then markup stripped); ONLY the link run is drawn as a link.
        public sealed class InlineLinkSentence
        {
            /// <summary>
            /// All three runs default to "", so an absent key still concatenates cleanly: the full
            /// sentence is Before + Link + After.
            /// </summary>
            public string Before { get; set; } = "";
            public string Link { get; set; } = "";
            public string After { get; set; } = "";
        }

        /// <summary>
        /// Not cached. Each call reads and validates the sentence again.
        /// </summary>
        public static InlineLinkSentence ExploreBannerSentence()
            => ReadInlineLinkSentence(stratum_explore_banner_sentence_json,
                "stratum_explore_banner_sentence_json", "the Explore banner's sentence");
        public static InlineLinkSentence TrialEndedBannerSentence()
            => ReadInlineLinkSentence(stratum_trial_ended_banner_sentence_json,
                "stratum_trial_ended_banner_sentence_json", "the trial-ended banner's sentence");

        /// <summary>
        /// Shared reader for both banners. entryPoint and what are used only in exception messages.
        /// </summary>
        private static InlineLinkSentence ReadInlineLinkSentence(
            Func<IntPtr> read, string entryPoint, string what)
        {
            IntPtr p;
            // read() runs inside try, so a missing library is wrapped here the same way as in the
            // other readers.
            try { p = read(); }
            catch (Exception cause)
            {
                throw new EngineConstantsUnavailableException(
                    "StratumBridge could not be loaded, so " + what + " is unreadable.", cause);
            }
            if (p == IntPtr.Zero) throw new EngineConstantsUnavailableException(entryPoint + " returned NULL.");

            string json;
            try { json = Marshal.PtrToStringUTF8(p); }
            finally { stratum_string_free(p); }

            var s = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<InlineLinkSentence>(json, ReadOptions);
            // A sentence without a link run is rejected. Before and After may be empty.
            if (s == null || string.IsNullOrEmpty(s.Link))
                throw new EngineConstantsUnavailableException(entryPoint + " returned an unusable payload: " + json);
            return s;
        }

        // MARK: Palette slots

        public static Rgba PaletteAt(int slot)
        {
            // count is never zero, because Load rejects an empty palette.
            int count = Palette.Count;
            // Wraps any slot, including negative ones. With 8 colors, slot 10 gives 2 and slot -1
            // gives ((-1 % 8) + 8) % 8 = 7. C#'s % keeps the sign of the dividend, which is why
            // the extra add and second modulo are needed.
            return Palette[((slot % count) + count) % count];
        }

        // MARK: Models

        // An inclusive range with an explicit default.
        public sealed class IntRange
        {
            /// <summary>
            /// Lo and Hi are both inclusive bounds.
            /// </summary>
            public int Lo { get; set; }
            public int Hi { get; set; }
            /// <summary>
            /// Binds the JSON key "default". Clamp does not apply to this value.
            /// </summary>
            [JsonPropertyName("default")] public int Default { get; set; }

            /// <summary>
            /// Raises the value to Lo, then caps it at Hi. With Lo 2 and Hi 10, 0 becomes 2 and 15
            /// becomes 10. If Lo exceeds Hi, the result is always Hi.
            /// </summary>
            public int Clamp(int value) => Math.Min(Math.Max(value, Lo), Hi);
        }

        public sealed class Dock
        {
            /// <summary>
            /// The default width. Clamp ignores it.
            /// </summary>
            [JsonPropertyName("default")] public double Default { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }

            /// <summary>
            /// Uses the same order as IntRange.Clamp. With Min 200 and Max 480, 600 becomes 480 and
            /// 100 becomes 200.
            /// </summary>
            public double Clamp(double width) => Math.Min(Math.Max(width, Min), Max);
        }

        // Engine limits (C.Limits, UIConstants.swift): the shared ranges each
        // platform's controls and confirmation thresholds start from.
        public sealed class LimitsPayload
        {
            /// <summary>
            /// An absent range leaves an all-zero IntRange, whose Clamp returns 0 for any input.
            /// </summary>
            public IntRange PartitionSeries { get; set; } = new IntRange();
            public IntRange GalleryPanels { get; set; } = new IntRange();
            /// <summary>
            /// Both flags default to true when the payload omits them.
            /// </summary>
            public bool OmitEmptyGalleryCells { get; set; } = true;
            public bool IncludeSelectionInChartExport { get; set; } = true;
            public IntRange ReportGroups { get; set; } = new IntRange();
            public IntRange LowessRobust { get; set; } = new IntRange();
            public IntRange PolynomialDegree { get; set; } = new IntRange();
            public IntRange HistogramBinCount { get; set; } = new IntRange();
            public IntRange ParetoThreshold { get; set; } = new IntRange();
        }

        /// <summary>
        /// Components pass through from the payload unchanged as doubles. As a record struct it
        /// compares by value.
        /// </summary>
        public readonly record struct Rgba(double R, double G, double B, double A);

        /// <summary>
        /// The stored shape of one color. Any absent component reads 0.
        /// </summary>
        private sealed class ColorPayload
        {
            public double R { get; set; }
            public double G { get; set; }
            public double B { get; set; }
            public double A { get; set; }

            public Rgba ToRgba() => new Rgba(R, G, B, A);
        }

        // The chart chrome: colors, the chart border and the bar styling.
        public sealed class ChromePayload
        {
            /// <summary>
            /// The properties are init-only, so once ChromeJson.ToPayload builds the chrome it
            /// cannot change. ChromeCache shares that one instance.
            /// </summary>
            public Rgba Foreground { get; init; }
            public Rgba PlotBackground { get; init; }
            public Rgba PanelBackground { get; init; }
            public Rgba GridColor { get; init; }
            public Rgba TickColor { get; init; }
            public Rgba ChartBorder { get; init; }
            public double ChartBorderWidth { get; init; }
            public Rgba NormalCurve { get; init; }
            public Rgba KdeCurve { get; init; }
            public double BarFillAlpha { get; init; }
            public double BarOutlineWidthFilled { get; init; }
            public double BarOutlineWidthHollow { get; init; }
        }

        // The chrome's disk shape; ToPayload converts every color once.
        private sealed class ChromeJson
        {
            /// <summary>
            /// Each color starts as an all-zero ColorPayload, so a missing key still converts
            /// without a null check.
            /// </summary>
            public ColorPayload Foreground { get; set; } = new ColorPayload();
            public ColorPayload PlotBackground { get; set; } = new ColorPayload();
            public ColorPayload PanelBackground { get; set; } = new ColorPayload();
            public ColorPayload GridColor { get; set; } = new ColorPayload();
            public ColorPayload TickColor { get; set; } = new ColorPayload();
            public ColorPayload ChartBorder { get; set; } = new ColorPayload();
            public double ChartBorderWidth { get; set; }
            public ColorPayload NormalCurve { get; set; } = new ColorPayload();
            public ColorPayload KdeCurve { get; set; } = new ColorPayload();
            public double BarFillAlpha { get; set; }
            public double BarOutlineWidthFilled { get; set; }
            public double BarOutlineWidthHollow { get; set; }

            /// <summary>
            /// Copies field by field, converting each color and passing the numbers through
            /// unchanged.
            /// </summary>
            public ChromePayload ToPayload() => new ChromePayload
            {
                Foreground = Foreground.ToRgba(),
                PlotBackground = PlotBackground.ToRgba(),
                PanelBackground = PanelBackground.ToRgba(),
                GridColor = GridColor.ToRgba(),
                TickColor = TickColor.ToRgba(),
                ChartBorder = ChartBorder.ToRgba(),
                ChartBorderWidth = ChartBorderWidth,
                NormalCurve = NormalCurve.ToRgba(),
                KdeCurve = KdeCurve.ToRgba(),
                BarFillAlpha = BarFillAlpha,
                BarOutlineWidthFilled = BarOutlineWidthFilled,
                BarOutlineWidthHollow = BarOutlineWidthHollow,
            };
        }

        // C.ChartRender canvas sizes, keyed by aspect (.document / .controlChart).
        public sealed class Canvas
        {
            /// <summary>
            /// Stored as double; ChartCanvas narrows both values to float.
            /// </summary>
            public double Width { get; set; }
            public double Height { get; set; }
        }

        // C.PrintFigure (ExportSheet.swift): the printable-figure dialog's settings.
        public sealed class PrintFigurePayload
        {
            /// <summary>
            /// "in" and "singleColumn" apply only when the payload omits those keys. The list
            /// fields default to empty and the numbers to 0.
            /// </summary>
            public string DefaultUnit { get; set; } = "in";
            public List<string> Units { get; set; } = new List<string>();
            public double MillimetersPerInch { get; set; }
            public double PointsPerInch { get; set; }
            public string DefaultWidthPreset { get; set; } = "singleColumn";
            public List<string> WidthPresets { get; set; } = new List<string>();
            public double SingleColumnInches { get; set; }
            public double SingleColumnMillimeters { get; set; }
            public double DoubleColumnInches { get; set; }
            public double DoubleColumnMillimeters { get; set; }
            public List<double> ResolutionPresets { get; set; } = new List<double>();
            public double DefaultResolution { get; set; }
            public double MinimumResolution { get; set; }
            public double MaximumResolution { get; set; }
            public double MinimumWidthInches { get; set; }
            public double MaximumWidthInches { get; set; }
            public long MaximumPixels { get; set; }
            public int WidthFieldFractionDigits { get; set; }
            public int ResolutionFieldFractionDigits { get; set; }
        }

        // Graph.swift: minimumPanelSize/maximumColumns/gridSpacing, the insets,
        // and the three CELL minimums that reserve each artifact's leading.
        public sealed class GalleryGridPayload
        {
            /// <summary>
            /// Every value reads 0 when the gallery section or one of its keys is absent.
            /// </summary>
            public double MinimumPanelHeight { get; set; }
            public double MinimumPanelWidth { get; set; }
            public double SingleArtifactInset { get; set; }
            public double GridSpacing { get; set; }
            public int MinColumns { get; set; }
            public int MaxColumns { get; set; }
            public double CellMinScreenHeight { get; set; }
            public double TightCellMinScreenHeight { get; set; }
            public double ControlCellMinScreenHeight { get; set; }
        }

        // ReportSheet.swift gridbagLayoutMeasure's caps: past the confirmation
        // count the sheet asks first; past the virtualization count it lists the
        // grid without measuring it. Correlation Matrix adds one label cell
        // before its variables.
        public sealed class ReportTableSizingPayload
        {
            /// <summary>
            /// RequiresConfirmation returns true only when the cell count exceeds this value; a
            /// count equal to it does not ask.
            /// </summary>
            public int ConfirmCellCount { get; set; }
            public int VirtualizeCellCount { get; set; }

            /// <summary>
            /// Negative rows or columns count as zero. For example, (-3, 5) gives 0 and (40, 25)
            /// gives 1000.
            /// </summary>
            public static int CellCount(int rows, int columns)
                => Math.Max(0, rows) * Math.Max(0, columns);

            /// <summary>
            /// One label column plus one column per variable: 10 parameters gives 10 × 11 = 110
            /// cells.
            /// </summary>
            public static int CorrelationCellCount(int parameters)
                => CellCount(parameters, parameters + 1);

            /// <summary>
            /// The comparison is strict. With ConfirmCellCount 1000, 40×25 (1000 cells) does not
            /// ask, but 41×25 (1025) does.
            /// </summary>
            public bool RequiresConfirmation(int rows, int columns)
                => CellCount(rows, columns) > ConfirmCellCount;

            // The gridbag's cell insets: CellVPadding for the measurement pass,
            // PreviewCellVPadding for the preview.
            public double CellHPadding { get; set; } = 6;
            /// <summary>
            /// These values apply only when the JSON omits the key; a payload value replaces them.
            /// </summary>
            public double CellVPadding { get; set; } = 4;
            public double PreviewCellVPadding { get; set; } = 2;
        }

        // A matrix whose cell count would exceed ConfirmCellCount asks before
        // drawing. The value lives in UIConstants.limits.scatterMatrix.
        public sealed class ScatterMatrixPayload
        {
            /// <summary>
            /// Compared against the number of variables squared.
            /// </summary>
            public int ConfirmCellCount { get; set; }

            // Cells the matrix body draws: one per variable pair.
            public static int CellCount(int variables)
                => Math.Max(0, variables) * Math.Max(0, variables);

            /// <summary>
            /// With ConfirmCellCount 25, 5 variables (25 cells) draws at once, while 6 variables
            /// (36 cells) asks first.
            /// </summary>
            public bool RequiresConfirmation(int variables)
                => CellCount(variables) > ConfirmCellCount;
        }

        // MARK: Annotation controls

        // PendingAnnotation.hasWidth/.hasDash per annotation kind (PlotAnnotation.swift).
        // Unknown kinds fall to true.
        public sealed class AnnotationControlsPayload
        {
            /// <summary>
            /// A known kind with an absent key reads false here, while an unknown kind reads true
            /// through AnnotationHasWidth and AnnotationHasDash.
            /// </summary>
            public bool HasWidth { get; set; }
            public bool HasDash { get; set; }
        }

        // MARK: The Ask panel's settings

        public sealed partial class AskPayload
        {
            /// <summary>
            /// Read through EngineConstants.Ask. Because the class is partial, other parts may
            /// declare more members.
            /// </summary>
            public bool LogQuestions { get; set; }
            public bool LocalThinks { get; set; }
            /// <summary>
            /// BuildsOutright true, HandOffDefault "none", GateBar 1, MaxLength 500 and composer
            /// rows 3 to 12 apply only when the payload omits those keys.
            /// </summary>
            public bool BuildsOutright { get; set; } = true;
            public string HandOffDefault { get; set; } = "none";
            public string LocalModel { get; set; } = "";
            public string LocalChatURL { get; set; } = "";
            public string GateModel { get; set; } = "";
            public string GateURL { get; set; } = "";
            public double GateBar { get; set; } = 1d;
            public int MaxLength { get; set; } = 500;
            public int ComposerMinRows { get; set; } = 3;
            public int ComposerMaxRows { get; set; } = 12;
        }

        // The whole stratum_ui_constants_json payload.
        private sealed class Payload
        {
            /// <summary>
            /// Must hold at least one entry or Load rejects the payload. The dock properties index
            /// it by name and throw KeyNotFoundException when that name is absent.
            /// </summary>
            public Dictionary<string, Dock> Docks { get; set; } = new Dictionary<string, Dock>();
            /// <summary>
            /// Must not be empty. Its order is the slot order that PaletteAt wraps over.
            /// </summary>
            public List<ColorPayload> Palette { get; set; } = new List<ColorPayload>();
            public ColorPayload OtherColor { get; set; } = new ColorPayload();
            public ChromeJson Chrome { get; set; } = new ChromeJson();
            public double DefaultAlpha { get; set; }
            public double PValueMaxLog { get; set; }
            public double PValueBarWidth { get; set; }
            /// <summary>
            /// Milliseconds, which the settle properties convert to TimeSpan.
            /// </summary>
            public double ContentSettleMs { get; set; }
            public double ThumbnailSettleMs { get; set; }
            public double InputSettleMs { get; set; }
            /// <summary>
            /// Read as a two-number range. Any other length makes ConfidenceLevelTypedRange use its
            /// fallback.
            /// </summary>
            public List<double> ConfidenceLevelTypedRange { get; set; } = new List<double>();
            /// <summary>
            /// Keyed by mode raw value, then by role, giving the list of excluded roles.
            /// </summary>
            public Dictionary<string, Dictionary<string, List<string>>> ChartRoleExclusions { get; set; }
                = new Dictionary<string, Dictionary<string, List<string>>>();
            /// <summary>
            /// Keyed by aspect, with "document" serving as the fallback.
            /// </summary>
            public Dictionary<string, Canvas> ChartCanvases { get; set; } = new Dictionary<string, Canvas>();
            public GalleryGridPayload GalleryGrid { get; set; } = new GalleryGridPayload();
            public PrintFigurePayload PrintFigure { get; set; } = new PrintFigurePayload();
            public ReportTableSizingPayload ReportTableSizing { get; set; } = new ReportTableSizingPayload();
            public ScatterMatrixPayload ScatterMatrix { get; set; } = new ScatterMatrixPayload();
            public double DatasheetDefaultColumnWidth { get; set; }
            public int RecentDocuments { get; set; }
            /// <summary>
            /// Keyed by annotation kind. A missing kind reads true through the accessor methods.
            /// </summary>
            public Dictionary<string, AnnotationControlsPayload> AnnotationControls { get; set; }
                = new Dictionary<string, AnnotationControlsPayload>();
            public SizePayload WelcomeCard { get; set; } = new SizePayload();
            public SizePayload WelcomeWithGuide { get; set; } = new SizePayload();
            public string WorkflowPaletteSide { get; set; } = "";
            public double WorkflowPaletteWidth { get; set; }
            public double CardBaseMinimumWidth { get; set; }
            public double InfoPopoverBaseWidth { get; set; }
            public SizePayload Preferences { get; set; } = new SizePayload();
            /// <summary>
            /// Stored shape only; the RowMark property converts it.
            /// </summary>
            public RowMarkJson RowMark { get; set; } = new RowMarkJson();
            public RowSelectionJson RowSelection { get; set; } = new RowSelectionJson();
            public RowStyleJson RowStyle { get; set; } = new RowStyleJson();
            /// <summary>
            /// Expected to hold exactly two non-empty marks; ApaItalicMarks throws otherwise.
            /// </summary>
            public List<string> ApaItalicMarks { get; set; } = new List<string>();
            public ControlBarPayload ControlBar { get; set; } = new ControlBarPayload();
            public SpacingPayload Spacing { get; set; } = new SpacingPayload();
            public LimitsPayload Limits { get; set; } = new LimitsPayload();
            public AskPayload Ask { get; set; } = new AskPayload();
        }

        public sealed class SpacingPayload
        {
            /// <summary>
            /// Plain spacing values, each 0 when absent.
            /// </summary>
            public double Tight { get; set; }
            public double Item { get; set; }
            public double Group { get; set; }
            public double Inset { get; set; }
            public double CompactInset { get; set; }
        }

        public sealed class ControlBarPayload
        {
            /// <summary>
            /// Plain control-bar values, each 0 when absent.
            /// </summary>
            public double ControlSpacing { get; set; }
            public double RowSpacing { get; set; }
            public double HintRowExtra { get; set; }
            public double GroupSpacing { get; set; }
            public double BandPaddingHorizontal { get; set; }
            public double BandPaddingVertical { get; set; }
            public double BandGap { get; set; }
            public double LabelMinimumWidth { get; set; }
        }

        // MARK: Row mark (RowMark.swift)

        // The payload's disk shape. The Rgba the views consume converts at ONE
        // place (RowMark).
        private sealed class RowMarkJson
        {
            /// <summary>
            /// Converted to Rgba by the RowMark property on each read.
            /// </summary>
            public ColorPayload Color { get; set; } = new ColorPayload();
            public ColorPayload Tint { get; set; } = new ColorPayload();
            public double GutterWidth { get; set; }
            public double DotDiameter { get; set; }
        }

        /// <summary>
        /// An immutable result with converted colors, compared by value.
        /// </summary>
        public sealed record RowMarkPayload(Rgba Color, Rgba Tint, double GutterWidth, double DotDiameter);

        /// <summary>
        /// Exposed as a tuple by RowSelection, tint alpha first.
        /// </summary>
        private sealed class RowSelectionJson
        {
            public double TintAlpha { get; set; }
            public double GutterAlpha { get; set; }
        }

        // MARK: Row style

        // Every dimension the row style draws with. StyledGutterWidth widens the
        // column so no glyph is shaved.
        public sealed class RowStyleJson
        {
            /// <summary>
            /// Public and handed out as-is, since every field is a double and needs no conversion.
            /// </summary>
            public double StyledGutterWidth { get; set; }
            public double StripeWidth { get; set; }
            public double GlyphSize { get; set; }
            public double StyledDotCenterX { get; set; }
            public double GlyphCenterX { get; set; }
            public double GlyphImageSize { get; set; }
            public double PlainDotCenterX { get; set; }
            public double SeparatorWidth { get; set; }
        }

        public sealed class SizePayload
        {
            /// <summary>
            /// Both values are 0 when the section is absent.
            /// </summary>
            public double Width { get; set; }
            public double Height { get; set; }
        }

        // Guide Me's spacing (stratum_chooser_layout_json).
        public sealed class ChooserLayoutPayload
        {
            /// <summary>
            /// Must be positive, or ChooserLayout rejects the payload.
            /// </summary>
            public double Gutter { get; set; }
            public double Section { get; set; }
            public double Row { get; set; }
            public double Line { get; set; }
            public double AfterHeading { get; set; }
            public double AroundControl { get; set; }
            public double LabelToControl { get; set; }
            public double TitleToSubtitle { get; set; }
            public double TileGap { get; set; }
            public double TileMinimumHeight { get; set; }
        }

        // The hints overlay's metrics at one display scale (stratum_hint_metrics_json).
        public sealed class HintMetricsPayload
        {
            /// <summary>
            /// Must be positive, or HintMetrics rejects the payload.
            /// </summary>
            public double BadgeDiameter { get; set; }
            public double BadgeFontSize { get; set; }
            public double CalloutBadgeDiameter { get; set; }
            public double CalloutBadgeFontSize { get; set; }
            public double CalloutWidth { get; set; }
            public double CalloutHorizontalPadding { get; set; }
            public double CalloutVerticalPadding { get; set; }
            public double CalloutTitleFontSize { get; set; }
            public double CalloutBodyFontSize { get; set; }
            public double CalloutGap { get; set; }
            public double BadgeBaselineInset { get; set; }
            public double RowBand { get; set; }

            /// <summary>
            /// Derived rather than read from JSON: a diameter of 18 gives a radius of 9.
            /// </summary>
            public double BadgeRadius => BadgeDiameter / 2d;
        }

        /// <summary>
        /// An immutable pairing of a scale with its metrics, for the single-slot HintMetrics cache.
        /// </summary>
        private sealed record HintMetricsCache(double Scale, HintMetricsPayload Value);

        // MARK: The chart workspace (ChartWorkspaceLayout.swift)

        // The docked panels every host shares, each with its own default and range.
        // C.Layout.chartInspector's width (ChartWorkspaceLayout.swift): the range
        // moves to one source (C7).
        public static Dock ChartInspectorDock => Loaded.Value.Docks["chartInspector"];
        /// <summary>
        /// Throws KeyNotFoundException when the payload has no "organize" dock, even though Load
        /// accepted it.
        /// </summary>
        public static Dock OrganizeDock => Loaded.Value.Docks["organize"];
        /// <summary>
        /// Throws KeyNotFoundException when the payload has no "workflow" dock.
        /// </summary>
        public static Dock WorkflowDock => Loaded.Value.Docks["workflow"];

        // Workflow's dock side (workflowPaletteSide "left"|"right") and its fixed
        // palette width.
        public static string WorkflowPaletteSide => Loaded.Value.WorkflowPaletteSide;
        /// <summary>
        /// Reads 0 when absent; WorkflowPaletteSide reads "" in the same case.
        /// </summary>
        public static double WorkflowPaletteWidth => Loaded.Value.WorkflowPaletteWidth;

        // C.Layout.card: the card's base minimum width.
        public static double CardBaseMinimumWidth => Loaded.Value.CardBaseMinimumWidth;

        // C.Layout.infoPopoverBaseWidth — the estimate/distribution popovers'
        // frame width.
        public static double InfoPopoverBaseWidth => Loaded.Value.InfoPopoverBaseWidth;

        // The welcome card's size.
        public static SizePayload WelcomeCard => Loaded.Value.WelcomeCard;

        // The welcome card's size with the guide shown.
        public static SizePayload WelcomeWithGuide => Loaded.Value.WelcomeWithGuide;
        /// <summary>
        /// The preferences size, read as-is and zero when absent.
        /// </summary>
        public static SizePayload Preferences => Loaded.Value.Preferences;

        // C.ControlBar (ChartWorkspaceLayout.swift): the docked panel's shared spacing, the
        // loaded state's band padding, and the fixed control width.
        public static ControlBarPayload ControlBar => Loaded.Value.ControlBar;

        // C.Spacing (ChartWorkspaceLayout.swift): the tight/item/group/inset
        // spacings the organize fields, the count-stepper panel, and the Ask
        // panel share.
        public static SpacingPayload Spacing => Loaded.Value.Spacing;

        // MARK: The Ask panel (LiveAnswerPanel.swift)

        public static Dock AskDock => Loaded.Value.Docks["ask"];

        // C.Palette.slots in UIConstants.swift: the group palette.
        public static IReadOnlyList<Rgba> Palette => PaletteCache.Value;

        // The app's color chrome — C.Chrome.
        public static ChromePayload Chrome => ChromeCache.Value;

        // The engine's picker vocabularies.
        public static class Picker
        {
            /// <summary>
            /// Vocabulary names passed to stratum_picker_choices_json and used as PickerCache keys.
            /// Each distinct name is loaded and cached separately.
            /// </summary>
            public const string CartView = "cartView";
            public const string CartResponseKind = "cartResponseKind";
            public const string TreeEnsembleView = "treeEnsembleView";
            public const string ImportanceMode = "importanceMode";
            public const string TreeComplexityRule = "treeComplexityRule";
            public const string BoostedLoss = "boostedLoss";
            /// <summary>
            /// Read by HistBinRuleUserCount and HistBinRuleUserWidth, which look for the raw values
            /// "# Bins" and "Bin Width".
            /// </summary>
            public const string HistBinRule = "histBinRule";
            public const string HistYScale = "histYScale";
            public const string KernelBandwidthRule = "kernelBandwidthRule";
            public const string BoxWhiskerStyle = "boxWhiskerStyle";
            public const string CorrelationDeletion = "correlationDeletion";
            public const string CorrelationCorrection = "correlationCorrection";
            public const string CorrelationCellContents = "correlationCellContents";
            public const string FrequencyOrder = "frequencyOrder";
            public const string ContingencyCells = "contingencyCells";
            public const string ParallelNormalization = "parallelNormalization";
            public const string SlopegraphColorMode = "slopegraphColorMode";
            public const string SlopegraphInputForm = "slopegraphInputForm";
            public const string SlopegraphWideLines = "slopegraphWideLines";
            public const string DumbbellInputForm = "dumbbellInputForm";
            public const string SlopegraphPresentation = "slopegraphPresentation";
            public const string SubsetCriterion = "subsetCriterion";
            public const string RegressionOperation = "regressionOperation";
            public const string CapabilityDistribution = "capabilityDistribution";
            public const string BarSortOrder = "barSortOrder";
            public const string DumbbellSortOrder = "dumbbellSortOrder";
            public const string ParetoSortOrder = "paretoSortOrder";
            public const string PieSortOrder = "pieSortOrder";
            public const string BarSeriesLayout = "barSeriesLayout";
            public const string BarValueLabels = "barValueLabels";
            public const string DotPlotValueLabels = "dotPlotValueLabels";
            public const string CountBarMarks = "countBarMarks";
            public const string BarErrorBars = "barErrorBars";
            public const string PieSliceLabels = "pieSliceLabels";
            public const string CategoryLegendDetail = "categoryLegendDetail";
            public const string TreemapTileLabels = "treemapTileLabels";
            public const string MosaicColorMode = "mosaicColorMode";
            public const string MosaicTileLabels = "mosaicTileLabels";
            public const string ControlChartDispersion = "controlChartDispersion";
            public const string CapabilityDispersion = "capabilityDispersion";
            public const string MovingRangeMethod = "movingRangeMethod";
            public const string AttributeRateChart = "attributeRateChart";
            public const string AttributeCountChart = "attributeCountChart";
            public const string HeatmapPalette = "heatmapPalette";
            public const string HeatmapShape = "heatmapShape";
            public const string HeatmapValueAggregate = "heatmapValueAggregate";
            public const string BoxTrendType = "boxTrendType";
            public const string ViolinInner = "violinInner";
            public const string ViolinScale = "violinScale";
            public const string DotLayout = "dotLayout";
            public const string ClusterMethod = "clusterMethod";
            public const string ClusterDistance = "clusterDistance";
            public const string ClusterLinkage = "clusterLinkage";
            public const string ClusterView = "clusterView";
            public const string ClusterAxisMode = "clusterAxisMode";
            public const string ClusterAlgorithm = "clusterAlgorithm";
            public const string TrendChartType = "trendChartType";
            public const string BubbleSizeMode = "bubbleSizeMode";
            public const string TrajectoryArrows = "trajectoryArrows";
            public const string TwoSampleAltHyp = "twoSampleAltHyp";
            public const string VarianceMode = "varianceMode";
            public const string VarianceModeSummary = "varianceModeSummary";
            public const string TwoSampleNormTest = "twoSampleNormTest";
            public const string TwoSampleNormTestSummary = "twoSampleNormTestSummary";
            public const string ClassificationCriterion = "classificationCriterion";
            public const string CorrelationMethod = "correlationMethod";
            public const string LeveneCenter = "leveneCenter";
            public const string SumOfSquaresType = "sumOfSquaresType";
            public const string LsMeansAdjustment = "lsMeansAdjustment";
            public const string RegressionPlotKind = "regressionPlotKind";
            public const string PcaLoadingScale = "pcaLoadingScale";
            /// <summary>
            /// GroupSmallPercents parses this vocabulary's raw values after trimming any trailing
            /// '%'. For example, "12.5%" becomes 12.5.
            /// </summary>
            public const string GroupSmallThreshold = "groupSmallThreshold";
            public const string AnnotationKind = "annotationKind";
            public const string BooleanDisplayStyle = "booleanDisplayStyle";
            public const string RegressionModel = "regressionModel";
            public const string RegressionContrasts = "regressionContrasts";
            public const string PredictorScaling = "predictorScaling";
            public const string RegressionStandardErrors = "regressionStandardErrors";
            public const string StepCriterion = "stepCriterion";
            public const string ColumnBooleanStyle = "columnBooleanStyle";
            public const string ImportDelimiter = "importDelimiter";
            public const string DateFormatPreset = "dateFormatPreset";
            public const string FontWeight = "fontWeight";
        }
    }
}
