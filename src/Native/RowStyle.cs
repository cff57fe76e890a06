namespace StratumWin.Native;

using System.Runtime.InteropServices;
using System.Text.Json;

/// <summary>An RGBA colour with channels in 0–1.</summary>
public readonly record struct StyleColor(double R, double G, double B, double A = 1)
{
    /// <summary>
    /// Each channel is scaled to 0–255 and rounded, so 0.5 becomes 128. Values outside 0–1 are not
    /// clamped before the byte cast.
    /// </summary>
    public System.Windows.Media.Color ToColor() =>
        System.Windows.Media.Color.FromArgb((byte)Math.Round(A * 255), (byte)Math.Round(R * 255),
            (byte)Math.Round(G * 255), (byte)Math.Round(B * 255));

    /// <summary>A colour from its RGBA slots in 0–1 (alpha 1 when only RGB is given); null when
    /// there are fewer than three.</summary>
    public static StyleColor? From(double[]? rgba) => rgba is { Length: >= 3 }
        ? new StyleColor(rgba[0], rgba[1], rgba[2], rgba.Length >= 4 ? rgba[3] : 1)
        : null;

    /// <summary>A WPF colour with its channels scaled to 0–1.</summary>
    public static StyleColor FromColor(System.Windows.Media.Color c) =>
        new(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0);
}

/// <summary>One item of the colour or marker menu.</summary>
public sealed class RowStyleItem
{
    public string Tag { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>RGBA in 0–1 of the item's colour, or null where none shows.</summary>
    public double[]? Swatch { get; set; }
    /// <summary>The item's marker shape, or null where it has none.</summary>
    public string? Glyph { get; set; }
}

/// <summary>The row-style menus, read from the bridge: the colour tools, then
/// the marker ones.</summary>
public sealed class RowStyleMenus
{
    public string ColorTitle { get; set; } = "";
    public List<List<RowStyleItem>> Color { get; set; } = new();
    public string MarkerTitle { get; set; } = "";
    public List<List<RowStyleItem>> Marker { get; set; } = new();
}

/// <summary>A column-link dialog's contents, read from the bridge.</summary>
public sealed class RowStyleLinkPrompt
{
    public string Title { get; set; } = "";
    public string Message { get; set; } = "";
    public string ColumnLabel { get; set; } = "";
    public List<ChoiceDto> Choices { get; set; } = new();
    public string? Current { get; set; }
    /// <summary>The caption of the choice that links nothing; blank gives none.</summary>
    public string NoneItem { get; set; } = "";
    public string ScaleLabel { get; set; } = "";
    public List<ScaleDto> Scales { get; set; } = new();
    public string Scale { get; set; } = "viridis";
    /// <summary>The two ends of the scale: low is the smallest value, high the
    /// largest.</summary>
    public string LowLabel { get; set; } = "";
    public double[] Low { get; set; } = Array.Empty<double>();
    public string HighLabel { get; set; } = "";
    public double[] High { get; set; } = Array.Empty<double>();
    public string LevelsNote { get; set; } = "";
    public string GradientNote { get; set; } = "";
    public bool Markers { get; set; }
    public string Ok { get; set; } = "";
    public string Cancel { get; set; } = "";
    public string PartitionContrast { get; set; } = "";
    public sealed class ChoiceDto
    {
        public string Name { get; set; } = "";
        public string Title { get; set; } = "";
        public bool Gradient { get; set; }
    }
    public sealed class ScaleDto
    {
        public string Tag { get; set; } = "";
        public string Title { get; set; } = "";
    }
}

public sealed class ColumnRowStyleMenu
{
    public int SectionIndex { get; set; }
    public List<ItemDto> Items { get; set; } = new();
    public sealed class ItemDto
    {
        public string Tag { get; set; } = "";
        public string Title { get; set; } = "";
        public bool Enabled { get; set; }
        public bool On { get; set; }
    }
}

public sealed class RowStateChoice
{
    public int Slot { get; set; }
    public string Title { get; set; } = "";
    /// <summary>The state's colour as RGBA in 0–1, or null where it has none.</summary>
    public double[]? Color { get; set; }
    public string? Shape { get; set; }
}

/// <summary>A column's levels with their colours or marker shapes.</summary>
public sealed class ValueStyleLevels
{
    public string Note { get; set; } = "";
    public List<Level> Levels { get; set; } = new();
    public List<string> Shapes { get; set; } = new();
    public sealed class Level
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public double[]? Color { get; set; }
        public string? Shape { get; set; }
        public double[] Auto { get; set; } = Array.Empty<double>();
        public string AutoShape { get; set; } = "";
    }
}

/// <summary>A row's colour and marker shape.</summary>
public sealed class RowLook
{
    /// <summary>The colour's RGBA slots, 0–1; <c>null</c> where none
    /// applies.</summary>
    public double[]? Color { get; set; }
    public string Shape { get; set; } = "";
    public bool IsEmpty => Color == null && Shape.Length == 0;
}

/// <summary>The column menu's catalogue, read once without a dataset.</summary>
public static class ColumnRowStyleApi
{
    static ColumnRowStyleMenu? _catalog;
    /// <summary>
    /// Read once with a null handle and column -1 and then cached for the life of the process. If
    /// the read fails, the empty menu is cached too.
    /// </summary>
    public static ColumnRowStyleMenu Catalog => _catalog ??=
        RowStyleApi.ReadColumnMenu(IntPtr.Zero, -1);
}

/// <summary>Bindings over the row-styles bridge: the menus' contents, the
/// availability and states the checkboxes show, and the gestures that run a
/// command.</summary>
public static class RowStyleApi
{
    static readonly JsonSerializerOptions Opts =
        new() { PropertyNameCaseInsensitive = true };

    /// <summary>One column's menu. A null handle yields the catalogue's menu.</summary>
    internal static ColumnRowStyleMenu ReadColumnMenu(IntPtr h, int col) =>
        Read<ColumnRowStyleMenu>(RowStyleNative.ColumnMenuJson(h, col)) ?? new();

    /// <summary>
    /// Returns null when the bridge gives no text or malformed JSON, so callers can substitute an
    /// empty default rather than throw.
    /// </summary>
    static T? Read<T>(IntPtr ptr) where T : class
    {
        // The pointer is passed to TakeString, so it must not be read or used again after this
        // call.
        var s = StratumNative.TakeString(ptr);
        if (string.IsNullOrEmpty(s)) return null;
        // Property names are matched case-insensitively, so the bridge's JSON casing need not
        // match these property names.
        try { return JsonSerializer.Deserialize<T>(s, Opts); }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>
    /// Cached after the first read, so a failed or empty read keeps an empty menu set until the
    /// process ends.
    /// </summary>
    static RowStyleMenus? _menus;
    /// <summary>The menus, read once.</summary>
    public static RowStyleMenus Menus => _menus ??= Read<RowStyleMenus>(RowStyleNative.MenuJson()) ?? new();

    /// <summary>Tag → openable.</summary>
    public static Dictionary<string, bool> RowStyleAvailability(this Dataset ds, IEnumerable<int> rows) =>
        Read<Dictionary<string, bool>>(RowStyleNative.AvailabilityJson(ds.Handle,
            RowMarkingNative.Csv(rows))) ?? new();

    /// <summary>Tag → mixed / on / off.</summary>
    public static Dictionary<string, string> RowStyleStates(this Dataset ds, IEnumerable<int> rows) =>
        Read<Dictionary<string, string>>(RowStyleNative.StatesJson(ds.Handle,
            RowMarkingNative.Csv(rows))) ?? new();

    /// <summary>Every tag's state at the datasheet pointer, for the cursor row
    /// and, where given, the clicked row.</summary>
    public static Dictionary<string, string> DatasheetRowStyleStates(this Dataset ds,
        long cursorRow, long clickedRow = -1) =>
        Read<Dictionary<string, string>>(RowStyleNative.DatasheetStatesJson(ds.Handle,
            cursorRow, clickedRow)) ?? new();

    /// <summary>Run a gesture by tag on the rows and return the bridge's code.</summary>
    public static int ApplyRowStyle(this Dataset ds, string tag, IEnumerable<int> rows) =>
        RowStyleNative.ApplyRowStyle(ds.Handle, tag, RowMarkingNative.Csv(rows));

    /// <summary>Links the rows' colours or markers to a column, with the scale and its low and
    /// high colours, and returns the bridge's code.</summary>
    public static int ApplyRowStyleLink(this Dataset ds, bool markers, string column, string scale,
        StyleColor low, StyleColor high) =>
        RowStyleNative.LinkApply(ds.Handle, markers ? 1 : 0, column, scale,
            low.R, low.G, low.B, high.R, high.G, high.B);

    /// <summary>The column-link dialog for the current column; null where the
    /// bridge gives none.</summary>
    public static RowStyleLinkPrompt? RowStyleLinkPrompt(this Dataset ds, bool markers) =>
        Read<RowStyleLinkPrompt>(RowStyleNative.LinkPromptJson(ds.Handle,
            markers ? 1 : 0));

    /// <summary>A column-link dialog read against the column it belongs to, by
    /// its name rather than by the current column; null where the bridge gives
    /// none.</summary>
    public static RowStyleLinkPrompt? RowStyleLinkPrompt(this Dataset ds, bool markers,
        string column) =>
        Read<RowStyleLinkPrompt>(RowStyleNative.LinkPromptForColumnJson(ds.Handle,
            markers ? 1 : 0, column));

    /// <summary>The menu for one column; negative columns are the
    /// catalogue's own.</summary>
    public static ColumnRowStyleMenu ColumnRowStyleMenu(this Dataset ds, int col) =>
        ReadColumnMenu(ds.Handle, col);

    /// <summary>The notes on a link; empty when there are none.</summary>
    public static List<string> RowStyleLinkNote(this Dataset ds, string id) =>
        Read<List<string>>(RowStyleNative.LinkNoteJson(ds.Handle, id)) ?? new();

    /// <summary>Run a column gesture by name; true where the bridge reports
    /// success.</summary>
    public static bool ChooseColumnRowStyle(this Dataset ds, bool markers, string column) =>
        RowStyleNative.ColumnChoose(ds.Handle, markers ? 1 : 0, column) != 0;

    /// <summary>Whether the dataset has any row styles.</summary>
    public static bool HasRowStyles(this Dataset ds) => RowStyleNative.HasRowStyles(ds.Handle) != 0;

    /// <summary>
    /// An opaque number from the bridge; it is returned as given, with no check on its value.
    /// </summary>
    public static long RowStylesKey(this Dataset ds) => RowStyleNative.RowStylesKey(ds.Handle);

    /// <summary>Every given row's look, in order, in one call.</summary>
    public static List<RowLook> RowLooks(this Dataset ds, IReadOnlyList<int> rows) =>
        Read<List<RowLook>>(RowStyleNative.RowLooksJson(ds.Handle, RowMarkingNative.Csv(rows)))
        ?? new();

    /// <summary>
    /// Asks for marker states when markers is true and for colour states otherwise.
    /// </summary>
    public static List<RowStateChoice> RowStateFilterChoices(this Dataset ds, bool markers) =>
        Read<List<RowStateChoice>>(RowStyleNative.FilterChoicesJson(ds.Handle,
            markers ? 1 : 0)) ?? new();

    /// <summary>
    /// Yields an empty set of levels when the bridge gives nothing or the JSON does not parse.
    /// </summary>
    public static ValueStyleLevels ValueStyleLevels(this Dataset ds, int col) =>
        Read<ValueStyleLevels>(RowStyleNative.ValueStyleLevelsJson(ds.Handle, col)) ?? new();

    /// <summary>The column's value styles as JSON; "{}" where there are none.</summary>
    public static string ValueStylesJson(this Dataset ds, int col) =>
        StratumNative.TakeString(RowStyleNative.ValueStylesJson(ds.Handle, col)) ?? "{}";

    /// <summary>Apply one set of value styles to several columns and return the
    /// bridge's code.</summary>
    public static int ApplyValueStyles(this Dataset ds, IEnumerable<int> cols, string stylesJson) =>
        RowStyleNative.ApplyValueStyles(ds.Handle, string.Join(",", cols), stylesJson);

    /// <summary>Whether row styles can be used by the given item.</summary>
    public static bool OffersRowStyles(this Dataset ds, string id) =>
        RowStyleNative.OffersRowStyles(ds.Handle, id) != 0;

    /// <summary>Whether the given item uses row styles.</summary>
    public static bool UsesRowStyles(this Dataset ds, string id) =>
        RowStyleNative.GetUsesRowStyles(ds.Handle, id) != 0;

    /// <summary>
    /// The bridge takes 1 or 0, and a nonzero return is read as success.
    /// </summary>
    public static bool SetUsesRowStyles(this Dataset ds, string id, bool on) =>
        RowStyleNative.SetUsesRowStyles(ds.Handle, id, on ? 1 : 0) != 0;
}

/// <summary>Images for the row-style menus: marker glyphs, colour swatches
/// and the check marks beside them.</summary>
public static partial class RowStyleGlyphs
{
    /// <summary>
    /// Render's frozen images by shape, colour and size, so a repeated glyph is drawn once.
    /// </summary>
    static readonly Dictionary<string, System.Windows.Media.ImageSource> Cache = new();

    public static System.Windows.Media.ImageSource Glyph(string shape, StyleColor? color, double size = 14) =>
        Render(shape, color, size);

    /// <summary>
    /// An empty shape asks Render for a plain colour block with no marker.
    /// </summary>
    public static System.Windows.Media.ImageSource Swatch(StyleColor color, double size = 14) =>
        Render("", color, size);

    /// <summary>The state's mark followed by the image, where there is one.</summary>
    public static System.Windows.UIElement StateIcon(string state, System.Windows.Media.ImageSource? image)
    {
        var panel = new System.Windows.Controls.StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal
        };
        // The mark is given a fixed width so that images stay aligned whether the state is on,
        // mixed or off.
        panel.Children.Add(new System.Windows.Controls.TextBlock
        {
            Text = StateMark(state),
            Width = 12,
            TextAlignment = System.Windows.TextAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        });
        // With no image, only the state mark is shown.
        if (image != null)
            panel.Children.Add(new System.Windows.Controls.Image { Source = image, Width = 14, Height = 14 });
        return panel;
    }

    /// <summary>
    /// Any state other than "on" or "mixed", including "off" and unknown values, shows no mark.
    /// </summary>
    public static string StateMark(string state) => state switch
    {
        "on" => "✓",
        "mixed" => "–",
        _ => ""
    };
}

/// <summary>The sample-sheet tool's slice size, whose bounds and default the
/// bridge owns.</summary>
public static class SampleSheetSize
{
    /// <summary>
    /// All four entry points use Cdecl, so the bridge must export them with the C calling
    /// convention.
    /// </summary>
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
    static extern double stratum_sample_sheet_default_percent();
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
    static extern long stratum_sample_sheet_default_count();
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
    static extern long stratum_sample_sheet_clamped_count(long n, long rowCount);
    [DllImport("StratumBridge", CallingConvention = CallingConvention.Cdecl)]
    static extern double stratum_sample_sheet_clamped_percent(double p);

    /// <summary>A slice percentage as the bridge clamps it.</summary>
    public static double ClampedPercent(double p) => stratum_sample_sheet_clamped_percent(p);

    public static double DefaultPercent => stratum_sample_sheet_default_percent();

    /// <summary>
    /// The bridge's long is clamped to int range before the cast, so a large value saturates
    /// instead of wrapping.
    /// </summary>
    public static int DefaultCount => (int)Math.Clamp(stratum_sample_sheet_default_count(),
        int.MinValue, int.MaxValue);

    /// <summary>A slice number as the bridge clamps it for the given row count.</summary>
    public static int ClampedCount(long n, long rowCount) =>
        (int)Math.Clamp(stratum_sample_sheet_clamped_count(n, rowCount), int.MinValue, int.MaxValue);

    /// <summary>A dataset's smallest valid slice number.</summary>
    public static int MinimumCount(long rowCount) => ClampedCount(long.MinValue, rowCount);

    /// <summary>A dataset's largest valid slice number.</summary>
    public static int MaximumCount(long rowCount) => ClampedCount(long.MaxValue, rowCount);

    /// <summary>The clamped value of a number field, falling back to the
    /// default percentage where the text is not valid.</summary>
    public static double PercentValue(string? text) =>
        ClampedPercent(StatsFormat.FieldIsValid(text)
            ? StatsFormat.FieldValue(text, DefaultPercent) : DefaultPercent);

    /// <summary>A slice percentage's text from its clamped value.</summary>
    public static string PercentText(string? text) => StatsFormat.FieldText(PercentValue(text), 3);
}

/// <summary>A path as shown to the user: with backslashes on Windows, as
/// given elsewhere.</summary>
public static class ShownPath
{
    public static string Of(string path) => Of(path, OperatingSystem.IsWindows());

    /// <summary>
    /// Only forward slashes change, and only on Windows; a path that already uses backslashes is
    /// returned as it is.
    /// </summary>
    public static string Of(string path, bool windows) =>
        windows ? path.Replace('/', '\\') : path;
}
