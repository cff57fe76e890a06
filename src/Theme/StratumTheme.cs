/*
 * Holds the colour, font and size tokens for chart drawing in SkiaSharp and for window chrome in
 * WPF. Chart colours are converted from the engine's Rgba values on each access, except the
 * palette, which is converted once and cached; the accent is fixed bytes shared by both planes.
 * Text sizes scale with InterfaceScale, which SetInterfaceScale sets from an accessibility size
 * name, while chart fonts come from mutable Pref fields that SetChartFonts overwrites together.
 * High-contrast variants swap accent brushes for system brushes, either by a caller's flag or by
 * reading the system setting on each access.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SkiaSharp;
using StratumWin.Native;

namespace StratumWin.Theme;

/// <summary>Stratum colours: the viridis palette, the grey "Other" category, the chart chrome, fonts and the interaction colours.</summary>
public static partial class StratumTheme
{
    // The accent is fixed, propagated from StratumMac (ThemeTests.swift derives it from accentColor). It and its pressed state used
    // to mirror the system accent colour; now they do not.
    private const byte AccentR = 0x00, AccentG = 0x78, AccentB = 0xD4;        // #0078D4  accent
    private const byte AccentPressedR = 0x00, AccentPressedG = 0x67, AccentPressedB = 0xB8; // #0067B8
    public static double DefaultAlpha => EngineConstants.DefaultAlpha;

    /// <summary>
    /// Each 0..1 component is scaled to 0..255 and rounded half up by adding 0.5 before the
    /// truncating cast: 0.5 gives 128 and 1.0 gives 255.
    /// </summary>
    private static SKColor Rgb(double r, double g, double b, double a = 1.0) =>
        new SKColor((byte)(r * 255 + 0.5), (byte)(g * 255 + 0.5), (byte)(b * 255 + 0.5), (byte)(a * 255 + 0.5));

    /// <summary>Pixel-plane twin: converts an engine <see cref="EngineConstants.Rgba"/> (the viridis palette, "Other", the row-mark tint) to
    /// the pixel plane's <see cref="SKColor"/>, so no pixel colour is written as a second copy (StratumEngine.mac ADR-039 §2).</summary>
    private static SKColor Rgb(EngineConstants.Rgba c) => Rgb(c.R, c.G, c.B, c.A);

    /// <summary>The WPF twin of <see cref="Rgb(EngineConstants.Rgba)"/>, for window chrome.</summary>
    public static Color Wpf(EngineConstants.Rgba c) =>
        Color.FromArgb((byte)(c.A * 255 + 0.5), (byte)(c.R * 255 + 0.5), (byte)(c.G * 255 + 0.5), (byte)(c.B * 255 + 0.5));

    /// <summary>The viridis palette as SkiaSharp colours, referencing the engine twin — the chart colour-cycle order and RGB parity are
    /// unchanged (StratumEngine.mac ADR-039 §2).</summary>
    private static readonly Lazy<SKColor[]> PaletteCache =
        new Lazy<SKColor[]>(static () => EngineConstants.Palette.Select(Rgb).ToArray());
    /// <summary>
    /// Select(Rgb) above resolves to the Rgba overload; the array is built on first access and the
    /// same instance is returned every time, so a caller writing into it changes it for every
    /// chart.
    /// </summary>
    public static SKColor[] Palette => PaletteCache.Value;
    /// <summary>
    /// Unlike the palette, this and the chrome colours below are converted afresh on every read,
    /// each returning a new SKColor value.
    /// </summary>
    public static SKColor OtherColor => Rgb(EngineConstants.OtherColor);
    /// <summary>
    /// The same fixed accent bytes as the WPF Accent, with opaque as the default alpha.
    /// </summary>
    public static SKColor AccentSk(byte alpha = 255) => new SKColor(AccentR, AccentG, AccentB, alpha);

    // ChartChrome twin (ADR-039 §2): engine twins feed the pixel-plane SkiaSharp colours, so no chart drawing colour is written twice.
    public static SKColor Foreground => Rgb(EngineConstants.Chrome.Foreground);
    public static SKColor TickColor => Rgb(EngineConstants.Chrome.TickColor);
    /// <summary>Tick labels use the standard ink, not the faint tick line: a rotated category label is the only cue naming its bar, so it must read
    /// as text rather than disappear.</summary>
    public static SKColor TickLabelColor => Foreground;
    public static SKColor GridColor => Rgb(EngineConstants.Chrome.GridColor);
    public static SKColor ChartBorder => Rgb(EngineConstants.Chrome.ChartBorder);
    public static SKColor PlotBackground => Rgb(EngineConstants.Chrome.PlotBackground);
    public static SKColor PanelBackground => Rgb(EngineConstants.Chrome.PanelBackground);
    /// <summary>
    /// Alpha and border width pass through from the engine unconverted; the width is narrowed to
    /// float for SkiaSharp strokes.
    /// </summary>
    public static double BarFillAlpha => EngineConstants.Chrome.BarFillAlpha;
    public static float ChartBorderWidth => (float)EngineConstants.Chrome.ChartBorderWidth;
    public static SKColor NormalCurve => Rgb(EngineConstants.Chrome.NormalCurve);
    public static SKColor KdeCurve => Rgb(EngineConstants.Chrome.KdeCurve);

    /// <summary>The accessibility interface scale, a whole-interface analogue of Larger Text: the interface text follows it through
    /// DynamicResource styles, and the chart text follows it for every chart drawn while it is set.</summary>
    public static double InterfaceScale { get; private set; } = 1.0;

    /// <summary>
    /// Only values read afterwards change: the size properties below multiply on each access, but
    /// sizes already read elsewhere keep the old scale. Matching in ScaleFor is exact and
    /// case-sensitive, so "Large" reads as 1.0.
    /// </summary>
    public static void SetInterfaceScale(string size) => InterfaceScale = ScaleFor(size);

    /// <summary>The multiplier for an accessibility text size; anything unrecognised reads as 1.0.</summary>
    public static double ScaleFor(string size) => size switch
    {
        "small" => 0.85,
        "large" => 1.15,
        "larger" => 1.3,
        "largest" => 1.45,
        _ => 1.0,
    };

    /// <summary>Text sizes, mirroring StratumSwift's Brand text styles. Body 13 pt
    /// stands in for NSFont.systemFontSize (stratum src/code/StratumSwift/Theme.swift).</summary>
    public static double BodySize => 13 * InterfaceScale;
    /// <summary>
    /// Every size is recomputed from InterfaceScale on each access: Body 13 at "large" (1.15) reads
    /// 14.95, at "small" (0.85) 11.05.
    /// </summary>
    public static double CalloutSize => 12 * InterfaceScale;
    public static double CaptionSize => 10 * InterfaceScale;
    public static double HeadlineSize => 13 * InterfaceScale;
    public static double Title2Size => 17 * InterfaceScale;
    public static double SubheadlineSize => 11 * InterfaceScale;
    /// <summary>
    /// Explanation text follows the callout size, so it scales with it.
    /// </summary>
    public static double ExplanationSize => CalloutSize;

    // The semibold face: "Segoe UI Semibold" where it resolves to a true semibold weight, otherwise Segoe UI requested
    // at weight 600, and failing that Segoe UI bold.
    private static SKTypeface ResolveSemibold()
    {
        // A face whose reported weight is below 600 is not accepted as semibold, whatever the
        // lookup returned.
        var preferred = SKTypeface.FromFamilyName("Segoe UI Semibold", SKFontStyle.Normal);
        if (preferred != null && preferred.FontWeight >= 600)
            return preferred;

        // Second choice: the main family asked for weight 600, accepted only if the resolved face
        // really is at least 600.
        var bolderSurrogate = SKTypeface.FromFamilyName(FontFamily, 600, (int)SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
        if (bolderSurrogate != null && bolderSurrogate.FontWeight >= 600)
            return bolderSurrogate;

        var boldSurrogate = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Bold);
        // Last resort order is bold, then the weight-600 request whatever its weight, then the
        // named face; the result can be null only if none resolved.
        return boldSurrogate ?? bolderSurrogate ?? preferred;
    }

    /// <summary>
    /// These initialize once at type load; they read only the FontFamily constant, so their order
    /// relative to its declaration below does not matter.
    /// </summary>
    public static readonly SKTypeface Regular = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Normal);
    public static readonly SKTypeface Semibold = ResolveSemibold();
    public static readonly SKTypeface Bold = SKTypeface.FromFamilyName(FontFamily, SKFontStyle.Bold);
    /// <summary>
    /// The same instance as Bold, not a separate typeface.
    /// </summary>
    public static readonly SKTypeface ReportEmphasis = Bold;
    public static readonly SKTypeface MonoDigit = SKTypeface.FromFamilyName(MonoFontFamily, SKFontStyle.Normal);
    public static readonly System.Windows.FontWeight ReportEmphasisWeight = FontWeights.Bold;

    // Chart point size: stratum src/code/StratumSwift/Theme.swift Theme.Font.
    public const string FontFamily = "Segoe UI";
    /// <summary>The monospaced family for digit columns in chart drawing.</summary>
    public const string MonoFontFamily = "Consolas";
    /// <summary>
    /// These defaults seed the Pref fields below and are not multiplied by InterfaceScale.
    /// </summary>
    public const float ChartTitleSize = 18;
    public const float AxisTitleSize = 15;
    public const float TickLabelSize = 12;
    public const float LegendSize = 11;

    // Preference-driven chart typography (mirrors Stratum.mac / StratumMathSwift
    // Theme.swift PrefFonts). A chart with Preferences open previews unsaved
    // changes; otherwise the saved settings are re-applied on startup and after
    // the Preferences window closes.
    public static float PrefChartTitleSize = ChartTitleSize;
    /// <summary>
    /// Public mutable fields; charts drawn after SetChartFonts read the new values, and charts
    /// already drawn keep what they used.
    /// </summary>
    public static float PrefAxisTitleSize = AxisTitleSize;
    public static float PrefTickSize = TickLabelSize;
    /// <summary>
    /// Defaults mirror the fixed faces: title semibold, axis title bold, ticks regular.
    /// </summary>
    public static SKTypeface PrefChartTitleFace = Semibold;
    public static SKTypeface PrefAxisTitleFace = Bold;
    public static SKTypeface PrefTickFace = Regular;

    /// <summary>Maps a per-font weight preference (the Mac SettingsView weight option strings) to a skia typeface weight.</summary>
    public static SKTypeface TypefaceFor(string weight, bool italic)
    {
        // Unrecognised strings, including other cases such as "Bold", fall back to Normal; "heavy"
        // maps to ExtraBold.
        SKFontStyleWeight w = weight switch
        {
            "thin" => SKFontStyleWeight.Thin,
            "light" => SKFontStyleWeight.Light,
            "medium" => SKFontStyleWeight.Medium,
            "semibold" => SKFontStyleWeight.SemiBold,
            "bold" => SKFontStyleWeight.Bold,
            "heavy" => SKFontStyleWeight.ExtraBold,
            _ => SKFontStyleWeight.Normal,
        };
        // A new typeface is requested on every call, always from the main family; only weight and
        // slant vary.
        return SKTypeface.FromFamilyName(FontFamily, w, SKFontStyleWidth.Normal,
            italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
    }

    public static void SetChartFonts(double titleSize, double axisTitleSize, double tickSize,
        string titleWeight, bool titleItalic, string axisTitleWeight, bool axisTitleItalic,
        string tickWeight, bool tickItalic)
    {
        // Sizes are stored exactly as given, not multiplied by InterfaceScale, and all six fields
        // are replaced on every call.
        PrefChartTitleSize = (float)titleSize;
        PrefAxisTitleSize = (float)axisTitleSize;
        PrefTickSize = (float)tickSize;
        PrefChartTitleFace = TypefaceFor(titleWeight, titleItalic);
        PrefAxisTitleFace = TypefaceFor(axisTitleWeight, axisTitleItalic);
        PrefTickFace = TypefaceFor(tickWeight, tickItalic);
    }

    /// <summary>
    /// Uses the same weight names and fallback as TypefaceFor, so a weight preference looks alike
    /// in WPF text and in chart drawing.
    /// </summary>
    public static FontWeight WpfWeightFor(string weight) => weight switch
    {
        "thin" => FontWeights.Thin,
        "light" => FontWeights.Light,
        "medium" => FontWeights.Medium,
        "semibold" => FontWeights.SemiBold,
        "bold" => FontWeights.Bold,
        "heavy" => FontWeights.ExtraBold,
        _ => FontWeights.Normal,
    };

    // Standing-rule colours, StratumUI Colors.swift, wherever a surface draws bare system colours.
    // Probability sign is blue up / red down (StratumUI Colors.swift TintPositive / TintNegative).
    public static readonly Color TintPositive = Color.FromRgb(0x00, 0x7A, 0xFF);
    public static readonly Color TintNegative = Color.FromRgb(0xFF, 0x3B, 0x30);
    /// <summary>The blue accent, #0078D4, propagated fixed from StratumMac.</summary>
    public static readonly Color Accent = Color.FromRgb(AccentR, AccentG, AccentB);
    // Pressed state of the accent, mirroring the Mac's ControlAccentColor pressed-state usage.
    public static readonly Color AccentPressed = Color.FromRgb(AccentPressedR, AccentPressedG, AccentPressedB);
    // Under Windows high-contrast themes, accent/alpha fills make text unreadable;
    // the accent tokens collapse to Windows system colours instead.
    private static readonly Brush AccentFillStandard = Frozen(Accent);
    /// <summary>
    /// These must stay below Accent and AccentPressed: static fields initialize in textual order,
    /// so declared earlier they would freeze the default all-zero, fully transparent colour.
    /// </summary>
    private static readonly Brush AccentPressedFillStandard = Frozen(AccentPressed);
    /// <summary>
    /// With high contrast the system highlight replaces the fixed accent, so the fill follows the
    /// user's theme.
    /// </summary>
    public static Brush AccentFillFor(bool highContrast) =>
        highContrast ? SystemColors.HighlightBrush : AccentFillStandard;
    public static Brush AccentPressedFillFor(bool highContrast) =>
        highContrast ? SystemColors.HighlightBrush : AccentPressedFillStandard;
    public static Brush OnAccentTextFor(bool highContrast) =>
        highContrast ? SystemColors.HighlightTextBrush : Brushes.White;
    /// <summary>
    /// A new frozen brush is allocated per call for the given alpha; under high contrast the alpha
    /// is ignored.
    /// </summary>
    public static Brush AccentFillAt(byte alpha, bool highContrast) =>
        highContrast ? SystemColors.HighlightBrush : Frozen(AccentAlpha(alpha));
    /// <summary>
    /// The tint takes the control background rather than the highlight, so a tinted surface under
    /// high contrast reads as a plain control.
    /// </summary>
    public static Brush AccentTintAt(byte alpha, bool highContrast) =>
        highContrast ? SystemColors.ControlBrush : Frozen(AccentAlpha(alpha));
    /// <summary>
    /// These read SystemParameters.HighContrast on each access, so a theme switch affects brushes
    /// fetched afterwards, not ones already assigned.
    /// </summary>
    public static Brush AccentFill => AccentFillFor(System.Windows.SystemParameters.HighContrast);
    public static Brush AccentPressedFill => AccentPressedFillFor(System.Windows.SystemParameters.HighContrast);
    public static Brush OnAccentText => OnAccentTextFor(System.Windows.SystemParameters.HighContrast);
    /// <summary>
    /// Text uses the hot-track brush under high contrast and the fixed accent fill otherwise.
    /// </summary>
    public static Brush AccentText =>
        System.Windows.SystemParameters.HighContrast ? SystemColors.HotTrackBrush : AccentFillStandard;

    /// <summary>Row-mark colour and tint, converted from the engine twins.</summary>
    public static Color RowMarkColor => Wpf(EngineConstants.RowMark.Color);
    public static Color RowMarkTintColor => Wpf(EngineConstants.RowMark.Tint);

    /// <summary>The legend background an "auto" legend takes: the chart's panel background.</summary>
    public static Color LegendAutoBackground => Wpf(EngineConstants.Chrome.PanelBackground);

    /// <summary>Makes a border fully capsule-shaped: corner radius half its height, tracked on size change.</summary>
    public static void MakeCapsule(Border border)
    {
        // The radius is recomputed on every size change, so a height of 24 gives a radius of 12;
        // each call adds another handler, and the handler stays attached for the border's
        // lifetime.
        border.SizeChanged += (_, _) =>
        {
            border.CornerRadius = new CornerRadius(border.ActualHeight / 2.0);
        };
    }

    /// <summary>Recursively multiplies every explicit local font size in a logical tree by <paramref name="factor"/>.
    /// Used to apply the interface-scale accessibility multiplier to a whole interface (report, number window, help window).
    /// 1.0 and non-positive factors are no-ops, because WPF rejects non-positive font sizes.</summary>
    public static void ScaleFontSizes(DependencyObject root, double factor)
    {
        // NaN fails every comparison, so it needs its own test to be skipped; a factor of 1.0
        // returns before any tree walk.
        if (factor == 1.0 || double.IsNaN(factor) || factor <= 0.0) return;
        var prop = TextElement.FontSizeProperty;
        // ReadLocalValue reports only a locally set value, so inherited and styled sizes are left
        // alone; scaling the same tree twice compounds, 12 at 1.3 becoming 15.6 and then 20.28.
        if (root.ReadLocalValue(prop) is double size)
            root.SetValue(prop, size * factor);
        // Logical children can be plain strings or other objects that are not DependencyObjects,
        // and the type test skips them.
        foreach (var child in LogicalTreeHelper.GetChildren(root))
            if (child is DependencyObject childDo) ScaleFontSizes(childDo, factor);
    }

    /// <summary>The accent at the given alpha, for focus outlines and tints.</summary>
    public static Color AccentAlpha(byte alpha) => Color.FromArgb(alpha, AccentR, AccentG, AccentB);

    /// <summary>
    /// Unlike Frozen below, this brush is left unfrozen and can be changed by its holder.
    /// </summary>
    public static Brush Brush(Color c) => new SolidColorBrush(c);

    /// <summary>The explanation paragraph shared by the about, numbers and help windows: callout size, secondary text.</summary>
    public static TextBlock Explanation(string text) => new TextBlock
    {
        Text = text,
        FontSize = ExplanationSize,
        Foreground = SecondaryText,
        TextWrapping = TextWrapping.Wrap
    };

    // Fill tints (headers, selection), row marks, grid and separator lines, window surfaces: these stay with the window chrome.
    public static readonly Color HeaderBackground = Color.FromArgb(0x24, 0x5E, 0x5C, 0xE6);
    public static readonly Color IdentifierTint = Color.FromArgb(0x24, 0x5E, 0x5C, 0xE6);
    /// <summary>
    /// Computed at type initialization from AccentAlpha, so it uses the same fixed accent bytes at
    /// alpha 0x1F.
    /// </summary>
    public static readonly Color SelectionFill = AccentAlpha(0x1F);
    public static readonly Color SelectionOutline = Accent;
    public static readonly Color GridLine = Color.FromArgb(0x80, 0xC8, 0xC8, 0xC8);
    public static readonly Color Separator = Color.FromRgb(0xD1, 0xD1, 0xD6);
    public static readonly Color WindowBackground = Colors.White;
    public static readonly Color ControlBackground = Color.FromRgb(0xF3, 0xF3, 0xF3);

    /// <summary>The standard secondary-text colour.</summary>
    public static readonly Brush SecondaryText = Frozen(Color.FromRgb(0x88, 0x88, 0x88));

    /// <summary>The row-width ceiling of the report and histogram content columns: StratumMac MainWindow.swift's
    /// maximum-width constraint 720.</summary>
    public const double HistogramMaxContentWidth = 720;

    /// <summary>The corner radius of a gallery cell.</summary>
    public const double GalleryCellCornerRadius = 8;

    /// <summary>
    /// Freezing makes the brush unmodifiable and usable from any thread, which the shared static
    /// brushes rely on.
    /// </summary>
    private static Brush Frozen(Color c)
    {
        var b = new SolidColorBrush(c);
        b.Freeze();
        return b;
    }
}
