/*
 * Wraps the native statistics and chart entry points of one dataset handle. It covers one-way,
 * factorial, repeated-measures and MANOVA analyses, summary settings, and box-whisker, violin and
 * density charts. Each method converts its arguments for the native call: booleans become 1 or 0,
 * and lists go as CSV strings or a JSON array. It then reads back one string through
 * StratumNative.TakeString and usually deserializes it with JsonOpts. Settings are saved by Set
 * methods under an analysis id and read back by Get or Config methods, while Defaults methods
 * return a new object rather than null. Chart methods pass _measure to native code and hold it
 * with GC.KeepAlive until the call returns.
 */
using System.Text.Json;
using SkiaSharp;

namespace StratumWin.Native;

/// <summary>
/// Owns a native dataset handle. Dispose to release.
/// </summary>
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    /// <summary>
    /// Never returns null. When the native JSON is empty or deserializes to null, a newly
    /// constructed AnovaDefaults is returned, so callers can read fields without a null check.
    /// </summary>
    public StratumWin.Native.AnovaDefaults AnovaDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.AnovaDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.AnovaDefaults();
        return JsonSerializer.Deserialize<StratumWin.Native.AnovaDefaults>(json, JsonOpts) ?? new StratumWin.Native.AnovaDefaults();
    }

    /// <summary>
    /// Unlike AnovaDefaults, an empty native string yields null here. The same AnovaDefaults type
    /// carries both the starting values and the settings stored for analysisId.
    /// </summary>
    public StratumWin.Native.AnovaDefaults? AnovaConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.AnovaConfigJsonPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<StratumWin.Native.AnovaDefaults>(json, JsonOpts);
    }

    /// <summary>
    /// Saves one-way ANOVA settings under id. Every bool crosses the boundary as 1 or 0, and list
    /// settings (responses, groupings, effect sizes, covariates) travel as CSV strings. The method
    /// is void, so no success or failure comes back to the caller.
    /// </summary>
    public void SetAnovaConfig(string id, string responsesCsv, string groupingsCsv, int byVarIdx, int minGroupSize, bool robust, bool transposed, bool showMeans, double postHocConfidence, string effectSizesCsv, bool showLevene, string leveneCenter, bool showTukey, bool showWelch, bool showGamesHowell, bool showDunn, string covariatesCsv, string lsMeansAdjustment)
    {
        // The argument order is set by the native entry point, not by this method's parameter
        // list. Here postHocConfidence sits between showMeans and effectSizesCsv, unlike in
        // AnovaSections. Match each position to the native signature when editing, because two
        // swapped int flags would still compile.
        StratumNative.AnovaSetConfigPtr(_handle, id, responsesCsv, groupingsCsv, byVarIdx, minGroupSize, robust ? 1 : 0, transposed ? 1 : 0, showMeans ? 1 : 0, postHocConfidence, effectSizesCsv, showLevene ? 1 : 0, leveneCenter, showTukey ? 1 : 0, showWelch ? 1 : 0, showGamesHowell ? 1 : 0, showDunn ? 1 : 0, covariatesCsv, lsMeansAdjustment);
    }

    /// <summary>
    /// Static because no dataset is involved: the result depends only on the section key and the
    /// robust and adjusted switches. An empty native string is turned into null, so callers test
    /// for null alone.
    /// </summary>
    public static string? AnovaSectionUnavailableReason(string sectionKey, bool robust, bool adjusted)
    {
        string? r = StratumNative.TakeString(StratumNative.AnovaSectionUnavailableReasonPtr(sectionKey, robust ? 1 : 0, adjusted ? 1 : 0));
        return string.IsNullOrEmpty(r) ? null : r;
    }

    /// <summary>Split-by-section one-way ANOVA report. Null on failure.</summary>
    public StratumWin.Native.AnovaReport? AnovaSections(
        string responsesCsv,
        string groupingsCsv,
        int byVarIdx,
        int minGroupSize,
        bool robust,
        bool transposed,
        string effectSizesCsv,
        bool showMeans,
        bool showLevene,
        string leveneCenter,
        bool showTukey,
        bool showWelch,
        bool showGamesHowell,
        bool showDunn,
        double postHocConfidence,
        string covariatesCsv,
        string lsMeansAdjustment,
        IReadOnlyCollection<string>? hidden = null)
    {
        // A null hidden collection is serialized as the empty JSON array "[]", so the native side
        // always receives an array. This serialization does not pass JsonOpts.
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        // Flags go as 1 or 0 in native order. Here postHocConfidence and hiddenJson come after
        // showDunn, following the effect-size and display switches.
        string? json = StratumNative.TakeString(StratumNative.AnovaSectionsJsonPtr(
            _handle, responsesCsv, groupingsCsv, byVarIdx, minGroupSize, robust ? 1 : 0, transposed ? 1 : 0,
            effectSizesCsv, showMeans ? 1 : 0, showLevene ? 1 : 0, leveneCenter, showTukey ? 1 : 0, showWelch ? 1 : 0,
            showGamesHowell ? 1 : 0, showDunn ? 1 : 0, postHocConfidence, hiddenJson, covariatesCsv, lsMeansAdjustment));
        // Both an empty native string and JSON that deserializes to null give null, so callers
        // handle the two cases the same way.
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.AnovaReport>(json, JsonOpts);
    }

    /// <summary>Factorial ANOVA (split-by-section). Null on failure.</summary>
    public StratumWin.Native.AnovaReport? Anova2Sections(
        string responsesCsv,
        string factorsCsv,
        bool interaction,
        int minGroupSize,
        bool robust,
        string ssType,
        bool showCellMeans,
        string covariatesCsv,
        string lsMeansAdjustment,
        IReadOnlyCollection<string>? hidden = null)
    {
        // Hidden handling matches AnovaSections: a null collection becomes "[]".
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        // hiddenJson goes before showCellMeans even though the C# parameter list puts hidden last;
        // the native signature dictates the position.
        string? json = StratumNative.TakeString(StratumNative.Anova2SectionsJsonPtr(
            _handle, responsesCsv, factorsCsv, interaction ? 1 : 0, minGroupSize, robust ? 1 : 0, ssType,
            hiddenJson, showCellMeans ? 1 : 0, covariatesCsv, lsMeansAdjustment));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.AnovaReport>(json, JsonOpts);
    }

    /// <summary>
    /// Follows the same fallback rule as AnovaDefaults and never returns null.
    /// </summary>
    public StratumWin.Native.Anova2Defaults Anova2Defaults()
    {
        string? json = StratumNative.TakeString(StratumNative.Anova2DefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.Anova2Defaults();
        return JsonSerializer.Deserialize<StratumWin.Native.Anova2Defaults>(json, JsonOpts) ?? new StratumWin.Native.Anova2Defaults();
    }

    /// <summary>
    /// Returns null when the native side returns nothing for analysisId.
    /// </summary>
    public StratumWin.Native.Anova2Defaults? Anova2Config(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.Anova2ConfigJsonPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<StratumWin.Native.Anova2Defaults>(json, JsonOpts);
    }

    /// <summary>
    /// Factorial counterpart of SetAnovaConfig. interaction, robust and showCellMeans become 1 or
    /// 0, and ssType and lsMeansAdjustment pass through unchanged as strings.
    /// </summary>
    public void SetAnova2Config(string id, string responsesCsv, string factorsCsv, bool interaction, int minGroupSize, bool robust, string ssType, bool showCellMeans, string covariatesCsv, string lsMeansAdjustment)
    {
        StratumNative.Anova2SetConfigPtr(_handle, id, responsesCsv, factorsCsv, interaction ? 1 : 0, minGroupSize, robust ? 1 : 0, ssType, showCellMeans ? 1 : 0, covariatesCsv, lsMeansAdjustment);
    }

    /// <summary>Factorial (two-way) ANOVA. Null on failure.</summary>
    public StratumWin.Native.ReportBundle? Anova2(
        string responsesCsv,
        string factorsCsv,
        bool interaction,
        int minGroupSize,
        bool robust,
        string ssType,
        string covariatesCsv,
        string lsMeansAdjustment)
    {
        // Unlike Anova2Sections, this call takes no hidden list and no cell-means switch, and it
        // yields a ReportBundle rather than an AnovaReport.
        string? json = StratumNative.TakeString(StratumNative.Anova2JsonPtr(_handle, responsesCsv, factorsCsv, interaction ? 1 : 0, minGroupSize, robust ? 1 : 0, ssType, covariatesCsv, lsMeansAdjustment));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportBundle>(json, JsonOpts);
    }

    /// <summary>
    /// Never null: empty output, or output that deserializes to null, becomes a default
    /// RepeatedMeasuresConfig.
    /// </summary>
    public StratumWin.Native.RepeatedMeasuresConfig RepeatedMeasuresDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.RepeatedMeasuresConfig();
        return JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresConfig>(json, JsonOpts) ?? new StratumWin.Native.RepeatedMeasuresConfig();
    }

    /// <summary>
    /// Returns null when native code returns nothing for analysisId.
    /// </summary>
    public StratumWin.Native.RepeatedMeasuresConfig? RepeatedMeasuresConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresConfigJsonPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresConfig>(json, JsonOpts);
    }

    /// <summary>
    /// Unlike the other setters, the whole config object is serialized with JsonOpts and sent as
    /// one JSON string. The native status is reported back: any nonzero value means true and zero
    /// means false.
    /// </summary>
    public bool SetRepeatedMeasuresConfig(string analysisId, StratumWin.Native.RepeatedMeasuresConfig config)
    {
        return StratumNative.RepeatedMeasuresSetConfig(_handle, analysisId, JsonSerializer.Serialize(config, JsonOpts)) != 0;
    }

    /// <summary>
    /// Only analysisId and the hidden list are passed, with null hidden sent as "[]"; every other
    /// input to the report comes from the native side.
    /// </summary>
    public StratumWin.Native.RepeatedMeasuresReport? RepeatedMeasuresReport(string analysisId, IReadOnlyCollection<string>? hidden = null)
    {
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresReportJsonPtr(_handle, analysisId, JsonSerializer.Serialize(hidden ?? Array.Empty<string>())));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresReport>(json, JsonOpts);
    }

    /// <summary>
    /// Static and needs no handle. Returns a default RepeatedMeasuresVocabulary instead of null
    /// when nothing usable comes back.
    /// </summary>
    public static StratumWin.Native.RepeatedMeasuresVocabulary RepeatedMeasuresVocabulary()
    {
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresVocabularyJsonPtr());
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.RepeatedMeasuresVocabulary();
        return JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresVocabulary>(json, JsonOpts) ?? new StratumWin.Native.RepeatedMeasuresVocabulary();
    }

    /// <summary>
    /// Never null: an empty or null result gives a default RepeatedMeasuresDraft.
    /// </summary>
    public StratumWin.Native.RepeatedMeasuresDraft RepeatedMeasuresDraft(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresDraftJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.RepeatedMeasuresDraft();
        return JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresDraft>(json, JsonOpts) ?? new StratumWin.Native.RepeatedMeasuresDraft();
    }

    /// <summary>
    /// The draft makes a JSON round trip: it is serialized with JsonOpts and sent with this
    /// dataset's handle, and the returned design is deserialized. Returns null when native code
    /// returns nothing.
    /// </summary>
    public StratumWin.Native.RepeatedMeasuresDesign? RepeatedMeasuresDesign(StratumWin.Native.RepeatedMeasuresDraft draft)
    {
        string draftJson = JsonSerializer.Serialize(draft, JsonOpts);
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresDesignJsonPtr(_handle, draftJson));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresDesign>(json, JsonOpts);
    }

    /// <summary>
    /// Falls back to a copy of draft.Cells when native code returns nothing or JSON null, and to an
    /// empty list when draft.Cells is also null. The returned list is always a new object, so
    /// changing it leaves draft.Cells untouched.
    /// </summary>
    public List<string> RepeatedMeasuresFillCells(StratumWin.Native.RepeatedMeasuresDraft draft)
    {
        string draftJson = JsonSerializer.Serialize(draft, JsonOpts);
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresFillCellsPtr(_handle, draftJson));
        if (string.IsNullOrEmpty(json)) return new List<string>(draft.Cells ?? []);
        return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>(draft.Cells ?? []);
    }

    /// <summary>
    /// Same contract as RepeatedMeasuresFillCells. The draft goes out as JSON and a new list of
    /// cell strings comes back, with a copy of draft.Cells, or an empty list, as the fallback.
    /// </summary>
    public List<string> RepeatedMeasuresMatchCells(StratumWin.Native.RepeatedMeasuresDraft draft)
    {
        string draftJson = JsonSerializer.Serialize(draft, JsonOpts);
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresMatchCellsPtr(_handle, draftJson));
        if (string.IsNullOrEmpty(json)) return new List<string>(draft.Cells ?? []);
        return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>(draft.Cells ?? []);
    }

    /// <summary>
    /// Static: it uses only the factor and text, with no dataset state. Only a JSON copy of factor
    /// is sent, so the argument itself is never modified. Returns a newly deserialized factor, or
    /// null when the native result is empty.
    /// </summary>
    public static StratumWin.Native.RepeatedMeasuresFactor? RepeatedMeasuresApplyLevelNames(StratumWin.Native.RepeatedMeasuresFactor factor, string text)
    {
        string factorJson = JsonSerializer.Serialize(factor, JsonOpts);
        string? json = StratumNative.TakeString(StratumNative.RepeatedMeasuresApplyLevelNamesPtr(factorJson, text));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.RepeatedMeasuresFactor>(json, JsonOpts);
    }

    // ---- MANOVA ----------------------------------------------------------

    public StratumWin.Native.ManovaDefaults ManovaDefaults()
    {
        // Never null; empty output falls back to a new ManovaDefaults.
        string? json = StratumNative.TakeString(StratumNative.ManovaDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.ManovaDefaults();
        return JsonSerializer.Deserialize<StratumWin.Native.ManovaDefaults>(json, JsonOpts) ?? new StratumWin.Native.ManovaDefaults();
    }

    /// <summary>
    /// Returns null when nothing comes back for analysisId, and reuses the ManovaDefaults shape for
    /// stored settings.
    /// </summary>
    public StratumWin.Native.ManovaDefaults? ManovaConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.ManovaConfigJsonPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.ManovaDefaults>(json, JsonOpts);
    }

    /// <summary>
    /// Saves MANOVA settings under id, with the chosen tests in testsCsv; robust and transposed
    /// cross the boundary as 1 or 0.
    /// </summary>
    public void SetManovaConfig(string id, string responsesCsv, string subGroupsCsv, int minGroupSize, bool robust, string testsCsv, bool transposed)
    {
        StratumNative.ManovaSetConfigPtr(_handle, id, responsesCsv, subGroupsCsv, minGroupSize, robust ? 1 : 0, testsCsv, transposed ? 1 : 0);
    }

    public StratumWin.Native.ReportBundle? Manova(string responsesCsv, string subGroupsCsv, int minGroupSize, bool robust, string testsCsv, bool transposed, IReadOnlyCollection<string>? hidden = null)
    {
        // A null hidden collection becomes "[]" before the call.
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        string? json = StratumNative.TakeString(StratumNative.ManovaJsonPtr(_handle, responsesCsv, subGroupsCsv, minGroupSize, robust ? 1 : 0, testsCsv, transposed ? 1 : 0, hiddenJson));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportBundle>(json, JsonOpts);
    }

    /// <summary>
    /// Works on single index arguments (responseIdx, subGroupIdx, byVarIdx) and one byVarValue
    /// instead of CSV lists. Returns null when native code returns nothing.
    /// </summary>
    public StratumWin.Native.ReportBundle? AnovaStandardTable(int responseIdx, int subGroupIdx, int byVarIdx, string byVarValue, int minGroupSize, bool robust, string effectSizesCsv)
    {
        string? json = StratumNative.TakeString(StratumNative.AnovaStandardJsonPtr(_handle, responseIdx, subGroupIdx, byVarIdx, byVarValue, minGroupSize, robust ? 1 : 0, effectSizesCsv));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<ReportBundle>(json, JsonOpts);
    }

    /// <summary>
    /// Text counterpart of AnovaStandardTable, with the same inputs plus fmt, whose meaning is
    /// decided natively. A null native string becomes string.Empty, so callers never receive null.
    /// </summary>
    public string ExportAnovaStandardText(int responseIdx, int subGroupIdx, int byVarIdx, string byVarValue, int minGroupSize, bool robust, string effectSizesCsv, int fmt)
        => StratumNative.TakeString(StratumNative.AnovaStandardExportTextPtr(_handle, responseIdx, subGroupIdx, byVarIdx, byVarValue, minGroupSize, robust ? 1 : 0, effectSizesCsv, fmt)) ?? string.Empty;

    // ---------------------------------------------------------------------
    // Distribution & Summary
    // ---------------------------------------------------------------------

    public StratumWin.Native.SummaryDefaults SummaryDefaults()
    {
        // Never null; a default SummaryDefaults replaces empty or null output.
        string? json = StratumNative.TakeString(StratumNative.SummaryDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.SummaryDefaults();
        return JsonSerializer.Deserialize<StratumWin.Native.SummaryDefaults>(json, JsonOpts) ?? new StratumWin.Native.SummaryDefaults();
    }

    public StratumWin.Native.SummaryDefaults? SummaryConfig(string analysisId)
    {
        // Returns null when nothing comes back for analysisId.
        string? json = StratumNative.TakeString(StratumNative.SummaryConfigJsonPtr(_handle, analysisId));
        return string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<StratumWin.Native.SummaryDefaults>(json, JsonOpts);
    }

    /// <summary>
    /// Canonical display name for a raw Summarize column profile statistic (native
    /// <c>SummaryStatDisplayName</c>).
    /// </summary>
    public static string? SummaryStatDisplayName(string? raw, double? level)
    {
        // A missing level is sent as double.NaN because the native parameter is a plain double;
        // raw may be null and is passed unchanged.
        IntPtr p = StratumNative.SummaryStatDisplayNamePtr(raw, level ?? double.NaN);
        string? s = StratumNative.TakeString(p);
        // Only a null result falls back to raw, so an empty string from native code reaches the
        // caller as is. Example: a null native result with raw set to "Mean" returns "Mean".
        return s ?? raw;
    }

    /// <summary>
    /// analysisId defaults to an empty string. The native text goes straight to
    /// GalleryLegend.Parse, including a null from TakeString.
    /// </summary>
    public StratumWin.Native.GalleryLegend HistogramGalleryLegend(int col, int flags, string partitionColsCsv, string analysisId = "")
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.HistogramGalleryLegendPtr(_handle, col, flags, partitionColsCsv, analysisId)));

    // ---- Box Whisker -----------------------------------------------------

    public void SetBoxWhisker(string id, int col, int whiskerType, int flags, int trendType, int statsMask, int paramGallery, string partitionColsCsv = "", string galleryColsCsv = "", string paramsCsv = "", string dataGroupColsCsv = "")
    {
        // Saves box-whisker settings under id, and the four CSV arguments default to empty
        // strings. paramGallery is already an int here, unlike the bool taken by
        // BoxWhiskerGalleryLegend.
        StratumNative.SetBoxWhisker(_handle, id, col, whiskerType, flags, trendType, statsMask, paramGallery, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv);
    }

    public StratumWin.Native.BoxWhiskerConfig? GetBoxWhisker(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.GetBoxWhiskerPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.BoxWhiskerConfig>(json, JsonOpts);
    }

    public List<StratumWin.Native.DrawOp> BoxWhiskerDisplayList(int col, int whiskerType, int flags, int trendType, int statsMask, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel, int cellMode, double width, double height)
    {
        // The try/finally makes GC.KeepAlive run after the native call, so the object in _measure
        // stays reachable for the whole call, even when the call throws.
        try
        {
            // Every layout input, including width, height and cellMode, goes to native code in one
            // call, which returns the draw operations as JSON.
            string? json = StratumNative.TakeString(StratumNative.BoxWhiskerDisplayListPtr(_handle, col, whiskerType, flags, trendType, statsMask, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, panelLabel, cellMode, width, height, _measure));
            // An empty native string makes this return null despite the non-nullable return type,
            // so callers check for null before iterating; otherwise the deserialized list is
            // returned.
            return string.IsNullOrEmpty(json) ? null! : JsonSerializer.Deserialize<List<StratumWin.Native.DrawOp>>(json, JsonOpts)!;
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<StratumWin.Native.TooltipRow> BoxWhiskerHitTest(int col, int whiskerType, int flags, int trendType, int statsMask, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel, int cellMode, double width, double height, double px, double py)
    {
        // Same KeepAlive guard as BoxWhiskerDisplayList.
        try
        {
        // Takes every BoxWhiskerDisplayList input plus the point px, py, so callers pass the same
        // values they drew with to query that drawing.
        string? json = StratumNative.TakeString(StratumNative.BoxWhiskerHitTestPtr(_handle, col, whiskerType, flags, trendType, statsMask, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, panelLabel, cellMode, width, height, px, py, _measure));
        // Never null: an empty string or JSON null gives an empty TooltipRow list.
        return string.IsNullOrEmpty(json) ? new List<StratumWin.Native.TooltipRow>() : JsonSerializer.Deserialize<List<StratumWin.Native.TooltipRow>>(json, JsonOpts) ?? new List<StratumWin.Native.TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// paramGallery is sent as 1 or 0, and any nonzero native result is read as true.
    /// </summary>
    public bool DistHasMultipleBoxes(int col, string partitionColsCsv, string galleryColsCsv, string paramsCsv, bool paramGallery)
        => StratumNative.DistHasMultipleBoxes(_handle, col, partitionColsCsv, galleryColsCsv, paramsCsv, paramGallery ? 1 : 0) != 0;

    /// <summary>
    /// The legend text is parsed by GalleryLegend.Parse; paramGallery is a bool here and is
    /// converted to 1 or 0.
    /// </summary>
    public StratumWin.Native.GalleryLegend BoxWhiskerGalleryLegend(int col, int whiskerType, int flags, int trendType, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, bool paramGallery, string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.BoxWhiskerGalleryLegendPtr(_handle, col, whiskerType, flags, trendType, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, paramGallery ? 1 : 0, id)));

    public void SetViolin(string id, int col, int flags, int trendType, int statsMask, int inner, int scale, int bandwidthRule, double bandwidth, int paramGallery, string partitionColsCsv = "", string galleryColsCsv = "", string paramsCsv = "", string dataGroupColsCsv = "")
    {
        // Violin settings add inner, scale, bandwidthRule and bandwidth to the box-whisker set and
        // leave out whiskerType; the CSV arguments default to empty strings.
        StratumNative.SetViolin(_handle, id, col, flags, trendType, statsMask, inner, scale, bandwidthRule, bandwidth, paramGallery, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv);
    }

    public StratumWin.Native.ViolinConfig? GetViolin(string id)
    {
        string? json = StratumNative.TakeString(StratumNative.GetViolinPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.ViolinConfig>(json, JsonOpts);
    }

    public List<StratumWin.Native.DrawOp> ViolinDisplayList(int col, int flags, int trendType, int statsMask, int inner, int scale, int bandwidthRule, double bandwidth, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel, int cellMode, double width, double height)
    {
        // Keeps _measure reachable until the native call finishes.
        try
        {
            string? json = StratumNative.TakeString(StratumNative.ViolinDisplayListPtr(_handle, col, flags, trendType, statsMask, inner, scale, bandwidthRule, bandwidth, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, panelLabel, cellMode, width, height, _measure));
            // As with box-whisker charts, empty output returns null, not an empty list.
            return string.IsNullOrEmpty(json) ? null! : JsonSerializer.Deserialize<List<StratumWin.Native.DrawOp>>(json, JsonOpts)!;
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<StratumWin.Native.TooltipRow> ViolinHitTest(int col, int flags, int trendType, int statsMask, int inner, int scale, int bandwidthRule, double bandwidth, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel, int cellMode, double width, double height, double px, double py)
    {
        try
        {
        // Same inputs as ViolinDisplayList plus the point px, py.
        string? json = StratumNative.TakeString(StratumNative.ViolinHitTestPtr(_handle, col, flags, trendType, statsMask, inner, scale, bandwidthRule, bandwidth, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, panelLabel, cellMode, width, height, px, py, _measure));
        // Never null: empty or null output becomes an empty list.
        return string.IsNullOrEmpty(json) ? new List<StratumWin.Native.TooltipRow>() : JsonSerializer.Deserialize<List<StratumWin.Native.TooltipRow>>(json, JsonOpts) ?? new List<StratumWin.Native.TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    public (int Row, string Column)? ViolinHitReveal(int col, int flags, int trendType, int statsMask, int inner, int scale, int bandwidthRule, double bandwidth, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, string galleryRawKey, string id, string panelLabel, int cellMode, double width, double height, double px, double py)
    {
        try
        {
            // The native text goes straight to ParseReveal, whose nullable (Row, Column) result is
            // returned unchanged; the finally below keeps _measure reachable during the call.
            return ParseReveal(StratumNative.TakeString(StratumNative.ViolinHitRevealPtr(_handle, col, flags, trendType, statsMask, inner, scale, bandwidthRule, bandwidth, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, galleryRawKey, id, panelLabel, cellMode, width, height, px, py, _measure)));
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Unlike ViolinDisplayList, the legend call takes no statsMask, inner, scale or bandwidth
    /// inputs.
    /// </summary>
    public StratumWin.Native.GalleryLegend ViolinGalleryLegend(int col, int flags, int trendType, string partitionColsCsv, string galleryColsCsv, string paramsCsv, string dataGroupColsCsv, bool paramGallery, string id)
        => GalleryLegend.Parse(StratumNative.TakeString(StratumNative.ViolinGalleryLegendPtr(_handle, col, flags, trendType, partitionColsCsv, galleryColsCsv, paramsCsv, dataGroupColsCsv, paramGallery ? 1 : 0, id)));

    // ------------------------------------------------------------------
    // Density
    // ------------------------------------------------------------------

    public void SetDensity(string id, int col, int flags, int bandwidthRule,
                           double bandwidth, int paramGallery,
                           string partitionColsCsv = "",
                           string galleryColsCsv = "", string paramsCsv = "")
    {
        // Density takes no trendType, statsMask or dataGroupColsCsv; the partition, gallery and
        // params CSVs default to empty strings.
        StratumNative.SetDensity(_handle, id, col, flags, bandwidthRule, bandwidth, paramGallery,
                   partitionColsCsv, galleryColsCsv, paramsCsv);
    }

    public StratumWin.Native.DensityConfig? GetDensity(string id)
    {
        // Returns null when no density settings come back for id.
        string? json = StratumNative.TakeString(StratumNative.GetDensityPtr(_handle, id));
        return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<StratumWin.Native.DensityConfig>(json, JsonOpts);
    }

    public List<StratumWin.Native.DrawOp> DensityDisplayList(int col, int flags,
                                           int bandwidthRule, double bandwidth,
                                           string partitionColsCsv,
                                           string galleryColsCsv, string paramsCsv,
                                           string galleryRawKey, string id,
                                           string panelLabel, int cellMode,
                                           double width, double height)
    {
        // Keeps _measure reachable for the duration of the native call.
        try
        {
        string? json = StratumNative.TakeString(StratumNative.DensityDisplayListPtr(_handle, col, flags, bandwidthRule,
                                          bandwidth, partitionColsCsv,
                                          galleryColsCsv, paramsCsv,
                                          galleryRawKey, id, panelLabel,
                                          cellMode, width, height, _measure));
        // Empty output returns null rather than an empty list, as in the other display-list
        // methods.
        return string.IsNullOrEmpty(json) ? null! : JsonSerializer.Deserialize<List<StratumWin.Native.DrawOp>>(json, JsonOpts)!;
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<StratumWin.Native.TooltipRow> DensityHitTest(int col,
                                          int flags, int bandwidthRule,
                                          double bandwidth,
                                          string partitionColsCsv,
                                          string galleryColsCsv, string paramsCsv,
                                          string galleryRawKey, string id,
                                          string panelLabel, int cellMode,
                                          double width, double height,
                                          double px, double py)
    {
        try
        {
        // Same inputs as DensityDisplayList plus the point px, py.
        string? json = StratumNative.TakeString(StratumNative.DensityHitTestPtr(_handle, col, flags, bandwidthRule,
                                          bandwidth, partitionColsCsv,
                                          galleryColsCsv, paramsCsv,
                                          galleryRawKey, id, panelLabel,
                                          cellMode, width, height, px, py, _measure));
        // Never null: empty or null output gives an empty list.
        return string.IsNullOrEmpty(json)
            ? new List<StratumWin.Native.TooltipRow>()
            : JsonSerializer.Deserialize<List<StratumWin.Native.TooltipRow>>(json, JsonOpts) ?? new List<StratumWin.Native.TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Returns the plot rectangle as X, Y, W and H; ParsePlotRect decides both the parsing and when
    /// the result is null.
    /// </summary>
    public (double X, double Y, double W, double H)? DensityPlotRect(int col, int flags,
                                              int bandwidthRule,
                                              double bandwidth,
                                              string partitionColsCsv,
                                              string galleryColsCsv,
                                              string paramsCsv,
                                              string galleryRawKey,
                                              string id,
                                              string panelLabel,
                                              int cellMode,
                                              double width,
                                              double height)
    {
        try
        {
            // Sends the same layout inputs as DensityDisplayList, without a point, and keeps
            // _measure reachable through the finally.
            return ParsePlotRect(StratumNative.TakeString(StratumNative.DensityPlotRectPtr(_handle, col, flags, bandwidthRule,
                                                bandwidth, partitionColsCsv,
                                                galleryColsCsv, paramsCsv,
                                                galleryRawKey, id, panelLabel,
                                                cellMode, width, height, _measure)));
        }
        finally { GC.KeepAlive(_measure); }
    }
}
