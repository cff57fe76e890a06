namespace StratumWin.Model;

/// The Guided Tour's stops and its narrator copy come from the shared Rust library
/// (`stratum_guided_tour_spots_json` / `stratum_guided_tour_copy_json`). The card
/// numbering is continuous and anchors to the *dataset* so every client's references
/// match.
public static partial class GuidedTour
{
    /// <summary>
    /// All exports use the Cdecl convention; string arguments are marshalled as UTF-8 to match the
    /// library's string type.
    /// </summary>
    private const string Dll = "StratumBridge";
    /// <summary>
    /// Frees a string the library allocated. Only pointers returned by the string exports below
    /// belong here.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern void stratum_string_free(nint ptr);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_spots_json(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_copy_json(
        int isSample, int autoRan, int userRan,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string flavor);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_catalog_json();
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_demo_chart_id(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_demo_target_id(
        nint dataset, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string action);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_result_card_id(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern int stratum_guided_tour_can_perform(
        nint dataset, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string action);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern int stratum_guided_tour_can_make_demo_chart(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern int stratum_guided_tour_configure_demo_chart(
        nint dataset, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string id);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_perform(
        nint dataset, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string action);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern int stratum_guided_tour_rows_menu_row(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_formula_example_json(nint dataset);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_spotlight_detail(
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string step,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string hint);
    [System.Runtime.InteropServices.DllImport(Dll, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] private static extern nint stratum_guided_tour_try_it_detail(
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string step,
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPUTF8Str)] string action,
        int applied);

    /// Which background operation a tour action is — both RowsMenu and the two demos
    /// drive the async backend queue. `markDemoRows`/`labelMarkedRows` are the
    /// markRows/label pair the tour samples seed.
    public static bool IsEngineAction(string action) {
        // Only these four action names count as engine actions; any other name, including "", gets
        // false.
        return action == "partitionDemo" || action == "galleryDemo"
            || action == "markDemoRows" || action == "labelMarkedRows";
    }

    /// The viewed analysis's row menu row. `-1` means the viewed analysis has no menu at all.
    public static int RowsMenuRow(nint dataset) => stratum_guided_tour_rows_menu_row(dataset);

    /// <summary>
    /// Copies an engine-owned UTF-8 string into managed memory and hands it back to the library.
    /// Every nint-returning string export in this class goes through here, so none of them should
    /// be freed elsewhere.
    /// </summary>
    private static string Take(nint p)
    {
        // A null pointer means the engine returned nothing; it is mapped to "" and never passed to
        // the free call.
        if (p == nint.Zero) return "";
        // The finally frees the native string even if decoding throws, so every non-null pointer
        // the engine hands out is released exactly once here.
        try { return System.Runtime.InteropServices.Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { stratum_string_free(p); }
    }
    /// <summary>
    /// An empty or missing reply reaches ParseSteps as "", so the parser decides what an empty tour
    /// looks like.
    /// </summary>
    public static IReadOnlyList<Step> Steps(nint dataset) => ParseSteps(Take(stratum_guided_tour_spots_json(dataset)));

    /// <summary>
    /// The three flags cross the boundary as 0 or 1, because the native signature takes ints rather
    /// than a marshalled bool.
    /// </summary>
    public static IReadOnlyList<Copy> CopyFor(bool isSample, bool autoRan, bool userRan, string flavor) =>
        ParseCopy(Take(stratum_guided_tour_copy_json(isSample ? 1 : 0, autoRan ? 1 : 0, userRan ? 1 : 0, flavor)));

    /// <summary>
    /// The catalog takes no dataset, so its content does not depend on what is loaded.
    /// </summary>
    public static IReadOnlyList<CatalogSection> Catalog() =>
        ParseCatalog(Take(stratum_guided_tour_catalog_json()));

    /// The chart the "Try it yourself" demo builds — chosen by the engine from the data.
    /// "" when the engine returns nothing.
    public static string DemoChartId(nint dataset) => Take(stratum_guided_tour_demo_chart_id(dataset));

    /// The spot the "Try it yourself" demo explains — chosen by the engine from its
    /// dataset. "" when the engine returns nothing.
    public static string DemoTargetId(nint dataset, string action) =>
        Take(stratum_guided_tour_demo_target_id(dataset, action));

    /// The result card the tour's final step lands on, "" when the engine returns nothing.
    public static string ResultCardId(nint dataset) => Take(stratum_guided_tour_result_card_id(dataset));

    /// Whether the engine says this action is possible on `dataset` right now.
    public static bool CanPerform(nint dataset, string action) =>
        stratum_guided_tour_can_perform(dataset, action) != 0;

    /// A stable identity for a spot list — its hints and actions in order, not the
    /// rendered text.
    public static string SpotsSignature(IReadOnlyList<Spot> spots) =>
        string.Join("\n", spots.Select(s => $"{s.Hint}|{s.Action}"));

    /// Names the demo's chart from the rail's list; `true` when the engine accepted it.
    public static bool ConfigureDemoChart(nint dataset, string id) =>
        stratum_guided_tour_configure_demo_chart(dataset, id) != 0;

    /// Whether the demo can chart anything right now.
    public static bool CanMakeDemoChart(nint dataset) =>
        stratum_guided_tour_can_make_demo_chart(dataset) != 0;

    /// The one action the tour's "Try it" buttons run.
    public static string Perform(nint dataset, string action) =>
        Take(stratum_guided_tour_perform(dataset, action));

    /// The spotlighted step's extra detail.
    public static string SpotlightDetail(string step, string hint) => Take(stratum_guided_tour_spotlight_detail(step, hint));

    /// The formula-forging step's column-formula example, or `null` when there is none.
    public static (string a, string b)? FormulaExample(nint dataset) =>
        ParseFormulaExample(Take(stratum_guided_tour_formula_example_json(dataset)));

    /// The "Try it" button's note after `action` ran. `applied` is whether it did the
    /// thing the spot explains.
    public static string TryItDetail(string step, string action, bool applied) =>
        Take(stratum_guided_tour_try_it_detail(step, action, applied ? 1 : 0));

    /// One spotlight cue: its `hint`, the action "Try this" runs, and the button's label.
    public sealed record Spot(string Hint, string Action, string ActionLabel, string Anchor = "")
    {
        /// <summary>
        /// An empty Anchor falls back to the hint, so a spot without an explicit anchor is located
        /// by its hint text.
        /// </summary>
        public string AnchorId => Anchor.Length > 0 ? Anchor : Hint;
    }
    /// <summary>
    /// Spots keeps the engine's order, and SpotsSignature depends on that order.
    /// </summary>
    public sealed record Step(string Token, string RailLabel, string Showing, IReadOnlyList<Spot> Spots);
    public sealed record Copy(string Step, string Title, string Subtitle);
    public sealed record CatalogSection(string Title, IReadOnlyList<string> Modes);
}
