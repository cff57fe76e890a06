using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using StratumWin.Native;

namespace StratumWin.Model;

/// <summary>User preferences. Canonical keys, names and defaults per
/// Specification Part XXXIX.</summary>
public sealed class Preferences
{
    /// <summary>
    /// Every default here is what a missing JSON key reads as, since deserialization keeps the
    /// initializer for any key the file omits.
    /// </summary>
    public string InterfaceTextSize { get; set; } = "standard";
    public string UiLanguage { get; set; } = "system";
    public string StatsNumberMode { get; set; } = "Significant";
    public int StatsDigits { get; set; } = 6;
    public bool StatsUseGroupingSeparator { get; set; } = true;
    /// <summary>
    /// Stored as a display-style name and passed to the engine unchanged; nothing in this class
    /// checks it.
    /// </summary>
    public string BooleanDisplayStyle { get; set; } = "true/false";

    // ---- Chart typography ----
    public double ChartTitleFontSize { get; set; } = 18;
    /// <summary>
    /// GalleryTitleFontSize is saved with the rest but is not among the fields ApplyToEngine sends.
    /// </summary>
    public double GalleryTitleFontSize { get; set; } = 18;
    public double GallerySubtitleFontSize { get; set; } = 16;
    public double ChartAxisFontSize { get; set; } = 12;
    public double ChartAxisTitleFontSize { get; set; } = 15;
    public double ChartLegendFontSize { get; set; } = 12;
    public double ChartLabelFontSize { get; set; } = 12;
    public double NoteTextSize { get; set; } = 11;
    public string ChartTitleWeight { get; set; } = "bold";
    public bool ChartTitleItalic { get; set; } = false;
    public string ChartSubtitleWeight { get; set; } = "regular";
    public bool ChartSubtitleItalic { get; set; } = false;
    public string ChartFooterWeight { get; set; } = "regular";
    public bool ChartFooterItalic { get; set; } = false;
    public string GalleryHeadingWeight { get; set; } = "bold";
    public bool GalleryHeadingItalic { get; set; } = false;
    public string AxisTitleWeight { get; set; } = "bold";
    public bool AxisTitleItalic { get; set; } = false;
    public string AxisTickWeight { get; set; } = "regular";
    public bool AxisTickItalic { get; set; } = false;
    public string LegendWeight { get; set; } = "regular";
    public bool LegendItalic { get; set; } = false;
    public string ChartLabelWeight { get; set; } = "regular";
    public bool ChartLabelItalic { get; set; } = false;

    /// <summary>
    /// These limit defaults come from EngineConstants, so a file written before a key existed picks
    /// up the engine's value for it.
    /// </summary>
    public int MaxPartitionSeries { get; set; } = EngineConstants.Limits.PartitionSeries.Default;
    public int MaxGalleryPanels { get; set; } = EngineConstants.Limits.GalleryPanels.Default;
    public bool OmitEmptyGalleryCells { get; set; } = EngineConstants.Limits.OmitEmptyGalleryCells;
    public int LowessRobustMaxN { get; set; } = StratumWin.Native.EngineConstants.Limits.LowessRobust.Default;
    public int MaxReportGroups { get; set; } = StratumWin.Native.EngineConstants.Limits.ReportGroups.Default;
    /// <summary>
    /// The export format, scale and orientation are kept here but only the orientation reaches the
    /// engine, as a Landscape flag.
    /// </summary>
    public string ChartExportFormat { get; set; } = "PNG";
    public int ChartExportScale { get; set; } = 2;
    public string ExportOrientation { get; set; } = "Portrait";

    /// <summary>The export's shape, one of the engine's <c>Aspect</c> names.
    /// "document" is the classic 6.5 × 4.5 in figure.</summary>
    public string ChartExportAspect { get; set; } = "document";

    /// <summary>The chart's on-screen intent, one of the engine's
    /// <c>OutputIntent</c> names. "screen" is the classic chart;
    /// "print" is a scholarly figure with editable print-side
    /// typography.</summary>
    public string ChartOutputIntent { get; set; } = "screen";

    /// <summary>The print figure's width (N-02) in the unit beside it.</summary>
    public double ChartPrintWidth { get; set; } =
        EngineConstants.PrintFigure.SingleColumnInches;

    /// <summary>The print width's stored unit: inch, mm or cm.</summary>
    public string ChartPrintWidthUnit { get; set; } =
        EngineConstants.PrintFigure.DefaultUnit;

    /// <summary>The raster DPI the print width co-defines, adjacent to
    /// its unit (N-02).</summary>
    public double ChartPrintDpi { get; set; } =
        EngineConstants.PrintFigure.DefaultResolution;
    /// <summary>
    /// The default is read from EngineConstants rather than written out here, so changing it means
    /// changing the engine constant.
    /// </summary>
    public bool IncludeSelectionInChartExport { get; set; } = EngineConstants.Limits.IncludeSelectionInChartExport;
    // The asking consents. These are plain data; the decision logic is
    // the engine's.
    /// <summary>May asked questions be logged.</summary>
    public bool AskStratumLogQuestions { get; set; } = EngineConstants.Ask.LogQuestions;
    /// <summary>May a built workflow be offered to save straight away.</summary>
    public bool AskStratumBuildsOutright { get; set; } = EngineConstants.Ask.BuildsOutright;
    /// <summary>Which consent questions have already been asked.</summary>
    public string AskStratumConsentAsked { get; set; } = "none";
    /// <summary>Whether the local-answerer notice has been shown. Default off.</summary>
    public bool AskStratumLocalNoticeShown { get; set; } = false;
    /// <summary>Whether drawer answers may be recorded locally. Default off.</summary>
    public bool AskStratumLocalLog { get; set; } = false;
    /// <summary>
    /// The hand-off default is the engine's constant, like the two consents above.
    /// </summary>
    public string AskStratumHandOff { get; set; } = EngineConstants.Ask.HandOffDefault;

    /// <summary>
    /// The cloud-reading defaults are read from CloudReadingNative.Default whenever a new
    /// Preferences is built.
    /// </summary>
    public bool CloudReadingsAllowed { get; set; } = StratumWin.Native.CloudReadingNative.Default.Allowed;
    public string CloudReadingProvider { get; set; } = StratumWin.Native.CloudReadingNative.Default.ProviderId;
    /// <summary>
    /// Empty strings here are real stored values and are written to the file as they stand.
    /// </summary>
    public string CloudReadingCustomEndpoint { get; set; } = "";
    public string CloudReadingCustomModel { get; set; } = "";
    public string AskOllamaModel { get; set; } = "";
    public bool CloudReadingPrefersOwnKey { get; set; } = StratumWin.Native.CloudReadingNative.Default.PrefersOwnKey;
    public string CloudReadingPipeline { get; set; } = "";

    /// <summary>The local chat address the drawer's optional offline
    /// answerer consults. Empty by default.</summary>
    public string AskStratumLocalChatURL { get; set; } = "";

    /// <summary>Who answers an Ask question (engine AskAnswererNative).</summary>
    public string AskAnswerer { get; set; } = StratumWin.Native.AskAnswererNative.Default.Answerer;
    /// <summary>Names hidden (H-12): changes only how owned variable
    /// names read aloud.</summary>
    public bool AskHidesNames { get; set; } = StratumWin.Native.AskAnswererNative.Default.HidesNames;
    /// <summary>The metered cloud answer's own consent, asked once and
    /// never bundled with asking (F-09).</summary>
    public bool AskCloudConsentAsked { get; set; } = StratumWin.Native.AskAnswererNative.Default.CloudConsentAsked;
    /// <summary>Use the user's own key when the allowance is spent (F-08).</summary>
    public bool AskOwnKeyWhenUsedUp { get; set; } = StratumWin.Native.AskAnswererNative.Default.UsesOwnKeyWhenUsedUp;
    /// <summary>
    /// Starts empty; this class gives the value no other meaning.
    /// </summary>
    public string AskAllowanceWarnedFor { get; set; } = "";

    /// <summary>
    /// A format name; ReportClipboardPayload.FileFormat saves any name it does not recognise as
    /// CSV.
    /// </summary>
    public string ReportExportFormat { get; set; } = "CSV";
    /// <summary>The report generator's style pick; any name the engine
    /// knows.</summary>
    public string ReportStyle { get; set; } = "Standard";
    public string DataExportFormat { get; set; } = "CSV";
    public double ChartInspectorWidth { get; set; } = StratumWin.Native.EngineConstants.ChartInspectorDock.Default;
    public double OrganizeWidth { get; set; } = StratumWin.Native.EngineConstants.OrganizeDock.Default;
    /// <summary>
    /// Each list starts as a fresh empty instance, so two Preferences objects never share the same
    /// list.
    /// </summary>
    public List<string> FavoriteWorkflows { get; set; } = new();
    public List<string> TrustedWorkflowCode { get; set; } = new();
    public double WorkflowWidth { get; set; } = StratumWin.Native.EngineConstants.WorkflowDock.Default;
    public string WorkflowPaletteSide { get; set; } = StratumWin.Native.EngineConstants.WorkflowPaletteSide;
    public string WorkflowRscriptPath { get; set; } = "";
    public string WorkflowPythonPath { get; set; } = "";
    public List<string> RecentWorkflows { get; set; } = new();
    public double AskWidth { get; set; } = StratumWin.Native.EngineConstants.AskDock.Default;

    /// <summary>
    /// DatasheetFontSize and DatasheetFontName are saved but not sent to the engine; their scope is
    /// Typography.
    /// </summary>
    public double DatasheetFontSize { get; set; } = 13;
    public string DatasheetFontName { get; set; } = "";
    /// <summary>
    /// ReportFontSize is sent to the engine and is scoped Numbers, so changing it marks report
    /// cards stale.
    /// </summary>
    public double ReportFontSize { get; set; } = 13;

    // Print headers/footers.
    public string PrintHeaderLeft { get; set; } = "";
    public string PrintHeaderCenter { get; set; } = "";
    public string PrintHeaderRight { get; set; } = "";
    /// <summary>
    /// The percent tokens are sent to the engine as literal text; this class never expands them.
    /// </summary>
    public string PrintFooterLeft { get; set; } = "%dataset";
    public string PrintFooterCenter { get; set; } = "Page %page of %totalpages";
    public string PrintFooterRight { get; set; } = "%date";

    /// <summary>Part N-02: resolves the export frame for <paramref name="aspect"/>.
    /// Engine-owned resolution; the desktop never does this arithmetic.</summary>
    public static (float Width, float Height) ChartCanvas(string aspect) =>
        EngineConstants.ChartCanvas(aspect);

    /// <summary>The canvas the current export aspect will use.</summary>
    public (float Width, float Height) ChartCanvasSize() => ChartCanvas(ChartExportAspect);

    /// <summary>Switches the width's unit (Part N-02), keeping the figure:
    /// a preset width stays that preset, any other width is converted
    /// through inches.
    ///
    /// Routing the unit through <see cref="SetChartPrintWidth"/> would be
    /// wrong: clamping a millimetre figure through the inch bounds loses
    /// up to the 254 mm ceiling before the unit is even applied, so a
    /// 300 mm figure became 250 mm on the switch that follows.</summary>
    public void SetChartPrintWidthUnit(string unit)
    {
        // Returning early on the same unit keeps the width exact, with no round trip through
        // inches.
        if (unit == ChartPrintWidthUnit) return;
        // The old unit is needed after the switch both to read the preset and to convert the typed
        // width.
        var previous = ChartPrintWidthUnit;
        // The preset has to be read in the old unit before the unit changes, or the width would be
        // matched against the wrong unit's presets.
        var preset = StratumWin.Export.ChartPrintFigure.WidthPreset(ChartPrintWidth, previous);
        // The unit is set before PresetWidth and Width are called, and both take it as the target
        // unit.
        ChartPrintWidthUnit = unit;
        // Every selectable preset keeps the width it selects; a typed
        // value takes the converted number.
        ChartPrintWidth = StratumWin.Export.ChartPrintFigure.PresetWidth(preset, unit)
            ?? StratumWin.Export.ChartPrintFigure.Width(StratumWin.Export.ChartPrintFigure.Inches(ChartPrintWidth, previous), unit);
    }

    /// <summary>A typed width in the width's own unit, clamped; a
    /// rejected entry changes nothing (N-02).</summary>
    public void SetChartPrintWidth(double typed)
    {
        // A null result from the clamp is a rejected entry, and it leaves the stored width
        // unchanged.
        if (StratumWin.Export.ChartPrintFigure.ClampWidth(typed, ChartPrintWidthUnit) is { } width)
            ChartPrintWidth = width;
    }

    /// <summary>A typed resolution, clamped; a rejected entry changes
    /// nothing (N-02).</summary>
    public void SetChartPrintResolution(double typed)
    {
        // A rejected DPI leaves the stored value unchanged, just as the width setter does.
        if (StratumWin.Export.ChartPrintFigure.ClampResolution(typed) is { } dpi)
            ChartPrintDpi = dpi;
    }

    /// <summary>The selector's value (N-02): the stored width's preset
    /// when it is one, otherwise "custom".</summary>
    public string ChartPrintWidthPreset() =>
        StratumWin.Export.ChartPrintFigure.WidthPreset(ChartPrintWidth, ChartPrintWidthUnit);

    /// <summary>Sets the width the named preset selects; "custom" and
    /// unknown names change nothing.</summary>
    public void ApplyChartPrintWidthPreset(string preset)
    {
        // PresetWidth returns null for "custom" and for unknown names, so those leave the width
        // alone.
        if (StratumWin.Export.ChartPrintFigure.PresetWidth(preset, ChartPrintWidthUnit) is { } width)
            ChartPrintWidth = width;
    }

    /// <summary>The export's print figure for <paramref name="aspect"/>,
    /// or <c>null</c> when none is resolved (N-02).</summary>
    public StratumWin.Export.ChartPrintFigure.Resolved? ChartPrintFigureFor(string aspect) =>
        StratumWin.Export.ChartPrintFigure.Resolve(
            aspect,
            StratumWin.Export.ChartPrintFigure.Inches(ChartPrintWidth, ChartPrintWidthUnit),
            ChartPrintDpi);

    /// <summary>
    /// Indentation applies only to the saved file; the engine payload uses the default serializer
    /// options.
    /// </summary>
    private static readonly JsonSerializerOptions WriteOptions = new()
    {
        WriteIndented = true,
        // Honest non-finite values instead of NaN/Infinity tokens the
        // reader rejects (Part XXVI.32).
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };

    /// <summary>Reading accepts the same non-finite number tokens the
    /// writer emits.</summary>
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
    };

    /// <summary>Seam for the slice's fixtures: production reads and
    /// writes <c>%APPDATA%/Stratum/preferences.json</c>; the slice
    /// redirects it without hard-coding the path in two places
    /// (Part XXVI.37). Same pattern as <see cref="RecentFiles.DirectoryOverride"/>.</summary>
    internal static string? DirectoryOverride { get; set; } = null;

    /// <summary>
    /// Apart from the file name, this path is built the same way as in RecentFiles, so both files
    /// share one folder unless overridden.
    /// </summary>
    private static string Dir => DirectoryOverride
        ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Stratum");
    /// <summary>
    /// Recomputed on every use, so setting DirectoryOverride takes effect on the next Save.
    /// </summary>
    internal static string FilePath => Path.Combine(Dir, "preferences.json");

    /// <summary>True when the last <c>Load</c> found a file but could not
    /// read it and fell back to defaults.</summary>
    public static bool LastLoadWasUnreadable { get; private set; }

    /// <summary>The stored preferences, or the defaults when the file is absent or cannot be
    /// read (then <see cref="LastLoadWasUnreadable"/> is set).</summary>
    public static Preferences Load()
    {
        var stored = Storage.AtomicFile.ReadJson<Preferences>(FilePath, ReadOptions);
        LastLoadWasUnreadable = stored.State == Storage.StoredFileState.Failed;
        return stored.Value ?? new Preferences();
    }

    /// <summary>Why the last <see cref="Save"/> failed, or null when it
    /// succeeded.</summary>
    public static string? LastSaveError { get; private set; }

    /// <summary>Returns false when the write fails — the caller may say so
    /// (Part XXXIX.16: preferences writes must not fail silently). The
    /// write is atomic (Part XXVI.30.6); the failure's message is kept in
    /// <see cref="LastSaveError"/>.</summary>
    public bool Save()
    {
        // Only StratumFileWriteException is caught; any other exception propagates and leaves
        // LastSaveError unchanged.
        try
        {
            // The file is written through AtomicFile, so a failed write does not leave a
            // half-written preferences file.
            Storage.AtomicFile.WriteJson(FilePath, this, WriteOptions);
            // Cleared on success so that an earlier failure does not stay reported after a later
            // good save.
            LastSaveError = null;
            return true;
        }
        catch (Storage.StratumFileWriteException ex)
        {
            LastSaveError = ex.Message;
            return false;
        }
    }

    /// <summary>Pushes the display- and export-affecting preferences into
    /// the engine so the numbers on the screen and in the report follow
    /// the Settings dialog.</summary>
    public void ApplyToEngine()
    {
        // The anonymous object's member names become the JSON keys the engine reads, so renaming a
        // property here changes the key.
        try { StratumWin.Native.StratumNative.SetPreferences(System.Text.Json.JsonSerializer.Serialize(new
        {
            StatsNumberMode,
            StatsDigits,
            StatsUseGroupingSeparator,
            BooleanDisplayStyle,
            MaxPartitionSeries,
            MaxGalleryPanels,
            OmitEmptyGalleryCells,
            IncludeSelectionInChartExport,
            LowessRobustMaxN,
            ReportFontSize,
            MaxReportGroups,
            PrintHeaderLeft,
            PrintHeaderCenter,
            PrintHeaderRight,
            PrintFooterLeft,
            PrintFooterCenter,
            PrintFooterRight,
            ChartTitleFontSize,
            GallerySubtitleFontSize,
            ChartAxisTitleFontSize,
            ChartAxisFontSize,
            ChartLegendFontSize,
            ChartTitleWeight,
            ChartTitleItalic,
            AxisTitleWeight,
            AxisTitleItalic,
            AxisTickWeight,
            AxisTickItalic,
            LegendWeight,
            LegendItalic,
            ChartSubtitleWeight,
            ChartSubtitleItalic,
            ChartFooterWeight,
            ChartFooterItalic,
            NoteTextSize,
            ChartLabelFontSize,
            ChartLabelWeight,
            ChartLabelItalic,
            ReportStyle,
            Landscape = ExportOrientation == "Landscape",
            WorkflowRscriptPath,
            WorkflowPythonPath,
        })); }
        catch (System.Exception ex)
        {
            // The engine keeps its defaults when this fails; a bridge
            // failure during teardown is not reported here.
            if (ex.GetType().Name != "EngineBridgeException")
                StratumWin.UI.AppLog.Write($"[Preferences.ApplyToEngine.failed: {ex.GetType().Name}: {ex.Message}]");
        }

    }
}
