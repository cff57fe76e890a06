/*
 * Gives Dataset access to the native engine's PCA, missing-data, reliability, scree, biplot,
 * correspondence-map and multiple-regression features. Most getters follow one path. The arguments
 * go to a StratumNative entry point together with the shared _handle, and every bool is flattened
 * to 1 or 0. Lists of hidden section keys are sent as a JSON array. The returned pointer becomes a
 * string through StratumNative.TakeString, and that string is deserialised with the shared
 * JsonOpts. Settings are written by Set calls keyed by analysis id and read back by Get or Config
 * calls, while the Sections, DisplayList, HitTest and Export methods compute output; plot methods
 * also pass _measure and keep it reachable until the native call finishes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using StratumWin.Controls;

namespace StratumWin.Native;

public sealed partial class Dataset
{
    /// <summary>
    /// Returns null when the native side hands back null or empty text for this analysis id. A
    /// non-empty payload that fails to parse is not caught here, so a JsonException reaches the
    /// caller.
    /// </summary>
    public StratumWin.Native.PCADefaults PCAConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.PCAConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.PCADefaults>(json, JsonOpts);
    }

    /// <summary>
    /// Stores PCA settings under id. Each bool becomes 1 or 0 because the native entry point takes
    /// ints. Nothing comes back, so this method gives no sign of whether the store succeeded.
    /// </summary>
    public void SetPCAConfig(string id, string paramsCsv, bool standardise, bool highlightLoadings, string loadingScale, int retain)
    {
        StratumNative.PCASetConfig(_handle, id, paramsCsv, standardise ? 1 : 0, highlightLoadings ? 1 : 0, loadingScale, retain);
    }

    /// <summary>
    /// Computes the PCA report from explicit parameters rather than from a stored config. The
    /// result reuses the AnovaReport shape and is null when the native side returns no text.
    /// </summary>
    public StratumWin.Native.AnovaReport PCASections(string paramsCsv, bool standardise, bool highlightLoadings, string loadingScale, int retain, IReadOnlyCollection<string> hidden = null)
    {
        // A null hidden collection is sent as an empty JSON array rather than as null, so the
        // native side always receives an array. For example, {"a","b"} is sent as ["a","b"] and
        // null is sent as [].
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        string? json = StratumNative.TakeString(StratumNative.PCASectionsJsonPtr(_handle, paramsCsv, standardise ? 1 : 0, highlightLoadings ? 1 : 0, loadingScale, retain, hiddenJson));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.AnovaReport>(json, JsonOpts);
    }

    /// <summary>
    /// fmt is handed to the native exporter unchanged, and analysisId defaults to an empty string.
    /// A null result is turned into "", so callers never receive null from an export.
    /// </summary>
    public string ExportPCAText(string paramsCsv, bool standardise, bool highlightLoadings, string loadingScale, int retain, int fmt, string analysisId = "")
        => StratumNative.TakeString(StratumNative.PCAExportTextPtr(_handle, paramsCsv, standardise ? 1 : 0, highlightLoadings ? 1 : 0, loadingScale, retain, fmt, analysisId)) ?? "";

    /// <summary>
    /// Unlike MissingDataConfig, this never returns null. Both empty text and a payload that
    /// deserialises to null fall back to a freshly constructed MissingDataDefaults.
    /// </summary>
    public StratumWin.Native.MissingDataDefaults MissingDataDefaults()
    {
        string? json = StratumNative.TakeString(StratumNative.MissingDataDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new StratumWin.Native.MissingDataDefaults();
        return JsonSerializer.Deserialize<StratumWin.Native.MissingDataDefaults>(json, JsonOpts) ?? new StratumWin.Native.MissingDataDefaults();
    }

    /// <summary>
    /// Uses the same type as the defaults but returns null on empty text. A caller can then tell
    /// "no stored config" apart from the values MissingDataDefaults() supplies.
    /// </summary>
    public StratumWin.Native.MissingDataDefaults MissingDataConfig(string analysisId)
    {
        string? json = StratumNative.TakeString(StratumNative.MissingDataConfigJsonPtr(_handle, analysisId));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.MissingDataDefaults>(json, JsonOpts);
    }

    public void SetMissingDataConfig(string id, string variablesCsv)
    {
        // variablesCsv is passed through exactly as given; it is not split or validated on this
        // side.
        StratumNative.MissingDataSetConfig(_handle, id, variablesCsv);
    }

    public StratumWin.Native.AnovaReport MissingDataSections(string variablesCsv, IReadOnlyCollection<string> hidden = null)
    {
        // Uses the same null-to-[] handling of hidden sections as PCASections.
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        // The report is built from variablesCsv directly, not from the config stored by
        // SetMissingDataConfig.
        string? json = StratumNative.TakeString(StratumNative.MissingDataSectionsJsonPtr(_handle, variablesCsv, hiddenJson));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.AnovaReport>(json, JsonOpts);
    }

    /// <summary>
    /// A null native result becomes "", matching the other Export methods.
    /// </summary>
    public string ExportMissingDataText(string variablesCsv, int fmt, string analysisId = "")
        => StratumNative.TakeString(StratumNative.MissingDataExportTextPtr(_handle, variablesCsv, fmt, analysisId)) ?? "";

    public StratumWin.Native.ReliabilityConfig GetReliability(string id)
    {
        // Returns null on empty text. Parse errors are not caught and propagate to the caller.
        string? json = StratumNative.TakeString(StratumNative.ReliabilityGetConfigPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.ReliabilityConfig>(json, JsonOpts);
    }

    public void SetReliability(string id, StratumWin.Native.ReliabilityConfig cfg)
    {
        // Serialising with the same JsonOpts that GetReliability reads with keeps property naming
        // consistent in both directions of the round trip.
        string json = JsonSerializer.Serialize(cfg, JsonOpts);
        StratumNative.ReliabilitySetConfig(_handle, id, json);
    }

    /// <summary>
    /// Unlike the PCA and missing-data reports, this one takes only the analysis id. The native
    /// side therefore works from the config previously stored with SetReliability.
    /// </summary>
    public StratumWin.Native.ReliabilityReport ReliabilitySections(string id, IReadOnlyCollection<string> hidden = null)
    {
        string hiddenJson = JsonSerializer.Serialize(hidden ?? Array.Empty<string>());
        string? json = StratumNative.TakeString(StratumNative.ReliabilitySectionsJsonPtr(_handle, id, hiddenJson));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<StratumWin.Native.ReliabilityReport>(json, JsonOpts);
    }

    /// <summary>
    /// This export is keyed by id alone, like ReliabilitySections, and a null result becomes "".
    /// </summary>
    public string ExportReliabilityText(string id, int fmt)
        => StratumNative.TakeString(StratumNative.ReliabilityExportTextPtr(_handle, id, fmt)) ?? "";

    /// <summary>
    /// Builds drawing operations for a plot of width by height, passing panelLabel and cellMode
    /// through unchanged. It returns null, not an empty list, when no text comes back.
    /// </summary>
    public List<DrawOp> ReliabilityPlotDisplayList(double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // _measure is handed to native code within this call. The finally block's GC.KeepAlive
            // keeps it reachable until both the native call and TakeString have finished, so the
            // collector cannot reclaim it while native code may still use it.
            string? json = StratumNative.TakeString(StratumNative.ReliabilityPlotDisplayListPtr(_handle, analysisId, panelLabel, cellMode, width, height, _measure));
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// Hit-tests the point (px, py) against a plot of the given width and height. It returns an
    /// empty list, never null, on empty text or a JSON null, so tooltip code can iterate the result
    /// without a check.
    /// </summary>
    public List<TooltipRow> ReliabilityPlotHitTest(double width, double height, double px, double py, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            string? json = StratumNative.TakeString(StratumNative.ReliabilityPlotHitTestPtr(_handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure));
            if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
            return JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    public (double X, double Y, double W, double H)? ReliabilityPlotRect(double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        // ParsePlotRect receives the possibly null string and produces the nullable X, Y, W, H
        // tuple. KeepAlive still runs if parsing throws, because it sits in the finally block.
        try { return ParsePlotRect(StratumNative.TakeString(StratumNative.ReliabilityPlotRectPtr(_handle, analysisId, panelLabel, cellMode, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>
    /// The native call happens only when ZoomGeometry invokes the lambda, which captures _handle,
    /// id, w, h and _measure. This entry point takes no panelLabel or cellMode.
    /// </summary>
    public string ReliabilityPlotZoomGeometry(string id, double w, double h)
        => ZoomGeometry(() => StratumNative.ReliabilityPlotZoomGeometryPtr(_handle, id, w, h, _measure));

    /// <summary>
    /// The four flags are sent in the order standardise, cumulative, barMarks, kaiser, each as 1 or
    /// 0, with paramsCsv last.
    /// </summary>
    public void SetScree(string id, bool standardise, bool cumulative, bool barMarks, bool kaiser, string paramsCsv)
        => StratumNative.SetScree(_handle, id, standardise ? 1 : 0, cumulative ? 1 : 0,
                                  barMarks ? 1 : 0, kaiser ? 1 : 0, paramsCsv);

    /// <summary>
    /// rowVar, colVar and frequency pass through as ints. inclMissing, cumulative and barMarks are
    /// flattened to 1 or 0.
    /// </summary>
    public void SetCorrespondenceScree(string id, int rowVar, int colVar, bool inclMissing, int frequency, bool cumulative, bool barMarks)
        => StratumNative.SetCorrespondenceScree(_handle, id, rowVar, colVar, inclMissing ? 1 : 0, frequency, cumulative ? 1 : 0, barMarks ? 1 : 0);

    public ScreeConfig GetScree(string id)
    {
        IntPtr p = StratumNative.GetScreePtr(_handle, id);
        string? json = StratumNative.TakeString(p);
        // As with the other config getters, empty text means null. Malformed JSON is not caught.
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<ScreeConfig>(json, JsonOpts);
    }

    public List<DrawOp> ScreeDisplayList(double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // The pointer is taken into a local first, but the flow matches
            // ReliabilityPlotDisplayList, including the _measure lifetime handling.
            IntPtr p = StratumNative.ScreeDisplayListPtr(_handle, analysisId, panelLabel, cellMode, width, height, _measure);
            string? json = StratumNative.TakeString(p);
            // Returns null rather than an empty list, so callers must check before drawing.
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> ScreeHitTest(double width, double height,
                                          double px, double py,
                                          string analysisId, string panelLabel = "",
                                          int cellMode = 0)
    {
        try
        {
            // Uses the same argument order as the reliability hit test: analysis, panel, cell
            // mode, size, then point.
            IntPtr p = StratumNative.ScreeHitTestPtr(_handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure);
            string? json = StratumNative.TakeString(p);
            // Empty text and a deserialised null both yield an empty list, never null.
            if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
            return JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Attach the two PCA-axis pickers to a Biplot analysis. <paramref name="pc1"/> /
    /// <paramref name="pc2"/> are PC indices. <paramref name="paramsCsv"/>/<paramref name="groupsCsv"/>
    /// are the parameter / grouping-factor selections.</summary>
    public void SetBiplot(string id, bool standardise, int pc1, int pc2, string paramsCsv, string groupsCsv)
        => StratumNative.SetBiplot(_handle, id, standardise ? 1 : 0, pc1, pc2, paramsCsv, groupsCsv);

    /// <summary>Current saved settings of a Biplot analysis, or null if not attached.</summary>
    public BiplotConfig GetBiplot(string id)
    {
        // Follows the null-on-empty convention. A malformed payload throws instead of returning
        // null.
        string? json = StratumNative.TakeString(StratumNative.GetBiplotPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<BiplotConfig>(json, JsonOpts);
    }

    /// <summary>Axis choices for a Biplot analysis's picker row, or <c>null</c> if not attached.</summary>
    public BiplotAxisChoices BiplotAxisChoices(string id)
    {
        // The choices come back already shaped for the picker row; nothing is filtered or sorted
        // here.
        string? json = StratumNative.TakeString(StratumNative.BiplotAxisChoicesPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<BiplotAxisChoices>(json, JsonOpts);
    }

    public List<DrawOp> BiplotDisplayList(double width, double height, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            // Same display-list flow as ScreeDisplayList, with _measure kept alive in the finally
            // block.
            IntPtr p = StratumNative.BiplotDisplayListPtr(_handle, analysisId, panelLabel, cellMode, width, height, _measure);
            string? json = StratumNative.TakeString(p);
            // Returns null when nothing comes back, unlike BiplotHitTest, which returns an empty
            // list.
            if (string.IsNullOrEmpty(json)) return null;
            return JsonSerializer.Deserialize<List<DrawOp>>(json, JsonOpts);
        }
        finally { GC.KeepAlive(_measure); }
    }

    public List<TooltipRow> BiplotHitTest(double width, double height, double px, double py, string analysisId, string panelLabel = "", int cellMode = 0)
    {
        try
        {
            IntPtr p = StratumNative.BiplotHitTestPtr(_handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure);
            string? json = StratumNative.TakeString(p);
            // Returns an empty list for both empty text and a JSON null.
            if (string.IsNullOrEmpty(json)) return new List<TooltipRow>();
            return JsonSerializer.Deserialize<List<TooltipRow>>(json, JsonOpts) ?? new List<TooltipRow>();
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Loupe plot rectangles of a Biplot analysis.</summary>
    public List<LoupeRect> BiplotLoupeRects(double width, double height, string analysisId)
    {
        // Loupe rectangles take no panelLabel or cellMode. The string, possibly null, goes to
        // ParseLoupeRects, the same parser CorrespondenceMapLoupeRects uses.
        try { return ParseLoupeRects(StratumNative.TakeString(StratumNative.BiplotLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public List<LoupeRect> CorrespondenceMapLoupeRects(double width, double height, string analysisId)
    {
        // Identical in shape to BiplotLoupeRects; only the native entry point differs.
        try { return ParseLoupeRects(StratumNative.TakeString(StratumNative.CorrespondenceMapLoupeRectsPtr(_handle, analysisId, width, height, _measure))); }
        finally { GC.KeepAlive(_measure); }
    }

    public int BiplotHitRow(double width, double height,
                             double px, double py,
                             string analysisId, string panelLabel = "",
                             int cellMode = 0)
    {
        try
        {
            // The native side returns an int directly, so there is no string to take or
            // deserialise. The value is passed through unchanged.
            return StratumNative.BiplotHitRow(_handle, analysisId, panelLabel, cellMode, width, height, px, py, _measure);
        }
        finally { GC.KeepAlive(_measure); }
    }

    /// <summary>Whether an analysis kind supports the zoom loupe — native source of truth,
    /// so adding a new zoomable plot needs no change here.</summary>
    public bool SupportsZoomLoupe(string analysisId)
        => StratumNative.AnalysisSupportsLoupe(_handle, analysisId) != 0;

    // MARK: - Multiple regression

    /// <summary>Distinct values of the categorical response column, for the reference-level picker.</summary>
    public IReadOnlyList<string> RegressionResponseLevels(int responseIdx,
                                                          string numericCsv, string categoricalCsv, string formulasJson,
                                                          bool intercept, string referencesJson,
                                                          string modelJson)
    {
        // Levels depend on the whole model specification, so every regression input is forwarded,
        // with intercept flattened to 1 or 0.
        string json = StratumNative.TakeString(StratumNative.RegressionResponseLevelsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, referencesJson, modelJson));
        if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
        // Deserialises as List<string> and exposes it as IReadOnlyList. Any exception during
        // parsing is swallowed and yields an empty array, so the picker simply shows no levels.
        try { return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>Native verdict for the residual-vs-fitted entry point.</summary>
    public bool RegressionOffersFitPlot(int responseIdx,
                                        string numericCsv, string categoricalCsv, string formulasJson,
                                        bool intercept, string referencesJson,
                                        string modelJson)
        => StratumNative.RegressionOffersFitPlot(_handle, responseIdx, numericCsv, categoricalCsv,
                                                 formulasJson, intercept ? 1 : 0, referencesJson,
                                                 modelJson) != 0;

    /// <summary>Distinct values of a categorical-factor column.</summary>
    public IReadOnlyList<string> RegressionFactorLevels(int col)
    {
        // Only the column index is sent; the rest of the model specification plays no part in
        // these levels.
        string json = StratumNative.TakeString(StratumNative.RegressionFactorLevelsPtr(_handle, col));
        if (string.IsNullOrEmpty(json)) return Array.Empty<string>();
        // Parse failures and null results both collapse to an empty sequence.
        try { return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>(); }
        catch { return Array.Empty<string>(); }
    }

    public RegressionDefaults RegressionDefaultsState()
    {
        // Never returns null. Empty text or a JSON null falls back to a new RegressionDefaults.
        string json = StratumNative.TakeString(StratumNative.RegressionDefaultsJsonPtr(_handle));
        if (string.IsNullOrEmpty(json)) return new RegressionDefaults();
        return JsonSerializer.Deserialize<RegressionDefaults>(json, JsonOpts) ?? new RegressionDefaults();
    }

    public RegressionReport Regression(int responseIdx,
                                       string numericCsv, string categoricalCsv, string formulasJson,
                                       bool intercept, int operation, int criterion,
                                       int subsetCap, double ciAlpha, string referencesJson,
                                       HeldOutRowsControls.State heldOut = default,
                                       RegressionDisplay display = null,
                                       string modelJson = "",
                                       bool card = false)
    {
        // heldOut defaults to null, so when no held-out selection is given, NoHeldOut supplies the
        // Validation, Test and Column values that are sent.
        var h = heldOut ?? NoHeldOut;
        // display defaults to a fresh RegressionDisplay, serialised with Json(card). The card flag
        // therefore changes only the display JSON. Empty text returns null, and parse errors
        // propagate.
        string json = StratumNative.TakeString(StratumNative.RegressionJsonPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, operation, criterion, subsetCap, ciAlpha, referencesJson,
            h.Validation, h.Test, h.Column, (display ?? new RegressionDisplay()).Json(card), modelJson));
        if (string.IsNullOrEmpty(json)) return null;
        return JsonSerializer.Deserialize<RegressionReport>(json, JsonOpts);
    }

    /// <summary>Prepares a pollable best-subsets run. Null if the request can't be prepared.</summary>
    public BestSubsetsJob PrepareSubsets(int responseIdx, string numericCsv, string categoricalCsv, string formulasJson,
                                         bool intercept, int criterion, int subsetCap, string referencesJson,
                                         string modelJson = "")
    {
        // criterion and subsetCap are the only search settings forwarded. No held-out rows or
        // display state take part in preparing the run.
        IntPtr h = StratumNative.RegressionSubsetsPrepare(_handle, responseIdx, numericCsv, categoricalCsv,
            formulasJson, intercept ? 1 : 0, criterion, subsetCap, referencesJson, modelJson);
        // A zero handle means native preparation failed and maps to null. Otherwise the raw handle
        // is wrapped in a BestSubsetsJob for polling.
        return h != IntPtr.Zero ? new BestSubsetsJob(h) : null;
    }

    public string ExportRegressionText(int responseIdx,
                                       string numericCsv, string categoricalCsv, string formulasJson,
                                       bool intercept, int operation, int criterion,
                                       int subsetCap, double ciAlpha, int fmt, string referencesJson,
                                       string analysisId = "",
                                       HeldOutRowsControls.State heldOut = default,
                                       RegressionDisplay display = null,
                                       string modelJson = "")
    {
        // Uses the same held-out fallback as Regression.
        var h = heldOut ?? NoHeldOut;
        // Display JSON is always built with Json(false) here, so an export never uses the card
        // form. A null result becomes "".
        return StratumNative.TakeString(StratumNative.RegressionExportTextPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, operation, criterion, subsetCap, ciAlpha, fmt, referencesJson,
            analysisId, h.Validation, h.Test, h.Column, (display ?? new RegressionDisplay()).Json(false), modelJson)) ?? "";
    }

    public RegressionPrediction RegressionPredict(int responseIdx,
                                                  string numericCsv, string categoricalCsv, string formulasJson,
                                                  bool intercept,
                                                  string valuesJson, string levelsJson, double alpha, string referencesJson,
                                                  HeldOutRowsControls.State heldOut = default, int operation = 0,
                                                  string modelJson = "")
    {
        // Falls back to NoHeldOut when no held-out rows are given, as the other regression calls
        // do.
        var h = heldOut ?? NoHeldOut;
        string json = StratumNative.TakeString(StratumNative.RegressionPredictPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, valuesJson, levelsJson, alpha, referencesJson, h.Validation, h.Test, h.Column, operation, modelJson));
        // Checks for the literal text "null" as well as empty text, returning null before any
        // deserialisation.
        if (string.IsNullOrEmpty(json) || json == "null") return null;
        return JsonSerializer.Deserialize<RegressionPrediction>(json, JsonOpts);
    }

    /// <summary>The current model's predictor columns for prediction input; null when unavailable.</summary>
    public RegressionPredictInputs RegressionPredictColumns(int responseIdx,
                                                            string numericCsv, string categoricalCsv, string formulasJson,
                                                            bool intercept, string referencesJson,
                                                            HeldOutRowsControls.State heldOut = default, int operation = 0,
                                                            string modelJson = "")
    {
        // heldOut ?? NoHeldOut is evaluated separately for each of the three fields, which gives
        // the same values as computing it once.
        string json = StratumNative.TakeString(StratumNative.RegressionPredictColumnsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, referencesJson,
            (heldOut ?? NoHeldOut).Validation, (heldOut ?? NoHeldOut).Test, (heldOut ?? NoHeldOut).Column, operation, modelJson));
        if (string.IsNullOrEmpty(json) || json == "null") return null;
        // Any deserialisation exception becomes null, matching the "unavailable" result for empty
        // text or a JSON null.
        try { return JsonSerializer.Deserialize<RegressionPredictInputs>(json, JsonOpts); }
        catch { return null; }
    }

    public List<string> RegressionReferenceColumns(int responseIdx, string numericCsv, string categoricalCsv, string formulasJson,
                                                   bool intercept, string modelJson = "")
    {
        // Takes no referencesJson, held-out rows or operation; the columns depend only on the
        // response, the predictor lists, the formulas, the intercept and the model.
        string json = StratumNative.TakeString(StratumNative.RegressionReferenceColumnsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, modelJson));
        if (string.IsNullOrEmpty(json)) return new List<string>();
        try { return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>(); }
        catch { return new List<string>(); }
    }

    public List<RegressionPredictorOption> RegressionPredictorOptions(int responseIdx, string numericCsv, string categoricalCsv, string formulasJson)
    {
        // Only the response and the three predictor inputs are sent. The intercept and model do
        // not affect these options.
        string json = StratumNative.TakeString(StratumNative.RegressionPredictorOptionsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson));
        if (string.IsNullOrEmpty(json)) return new List<RegressionPredictorOption>();
        // Empty text, a JSON null and parse errors all yield an empty list.
        try { return JsonSerializer.Deserialize<List<RegressionPredictorOption>>(json, JsonOpts) ?? new List<RegressionPredictorOption>(); }
        catch { return new List<RegressionPredictorOption>(); }
    }

    public Dictionary<string, List<string>> RegressionPredictLevels(int responseIdx,
                                                                    string numericCsv, string categoricalCsv, string formulasJson,
                                                                    bool intercept, string referencesJson,
                                                                    HeldOutRowsControls.State heldOut = default, int operation = 0,
                                                                    string modelJson = "")
    {
        // The result maps a name to its list of levels. Empty text or any parse failure gives an
        // empty dictionary, never null.
        string json = StratumNative.TakeString(StratumNative.RegressionPredictLevelsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, referencesJson,
            (heldOut ?? NoHeldOut).Validation, (heldOut ?? NoHeldOut).Test, (heldOut ?? NoHeldOut).Column, operation, modelJson));
        if (string.IsNullOrEmpty(json)) return new Dictionary<string, List<string>>();
        try { return JsonSerializer.Deserialize<Dictionary<string, List<string>>>(json, JsonOpts) ?? new Dictionary<string, List<string>>(); }
        catch { return new Dictionary<string, List<string>>(); }
    }

    // Residual View provenance: the predictor name for the given coefficient index.
    public string RegressionResidualPredictor(int responseIdx,
                                              string numericCsv, string categoricalCsv, string formulasJson,
                                              bool intercept, string referencesJson, int coefficientIndex,
                                              HeldOutRowsControls.State heldOut = default, int operation = 0,
                                              string modelJson = "")
    {
        // coefficientIndex is sent between the held-out column and operation, matching the native
        // parameter order.
        string json = StratumNative.TakeString(StratumNative.RegressionResidualPredictorPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, referencesJson,
            (heldOut ?? NoHeldOut).Validation, (heldOut ?? NoHeldOut).Test, (heldOut ?? NoHeldOut).Column, coefficientIndex, operation, modelJson));
        if (string.IsNullOrEmpty(json) || json == "null") return null;
        // Only the Name property of the returned object is kept. A JSON null, empty text or a
        // parse error all give null.
        try { return JsonSerializer.Deserialize<RegressionResidualPredictorDto>(json, JsonOpts)?.Name; }
        catch { return null; }
    }

    /// <summary>Writes the regression's Fitted and Residual columns into the live table and returns their names.</summary>
    public List<string> AddRegressionPredictions(int responseIdx,
                                                 string numericCsv, string categoricalCsv, string formulasJson,
                                                 bool intercept, string fittedName, string residualName, string referencesJson,
                                                 HeldOutRowsControls.State heldOut = default, int operation = 0,
                                                 string modelJson = "", string analysisId = "")
    {
        // This call changes the dataset, so the held-out fallback and the operation decide which
        // rows the written values come from on the native side.
        var h = heldOut ?? NoHeldOut;
        string json = StratumNative.TakeString(StratumNative.RegressionAddPredictionsPtr(
            _handle, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, fittedName, residualName, referencesJson,
            h.Validation, h.Test, h.Column, operation, modelJson, analysisId));
        if (string.IsNullOrEmpty(json)) return new List<string>();
        // Returns the names actually written, which the native side reports. Unlike the read-only
        // regression helpers, parse errors are not caught here.
        return JsonSerializer.Deserialize<List<string>>(json, JsonOpts) ?? new List<string>();
    }

    public void SetRegression(string id, int responseIdx,
                              string numericCsv, string categoricalCsv, string formulasJson,
                              bool intercept, int operation, int criterion,
                              int subsetCap, double ciAlpha, string referencesJson,
                              HeldOutRowsControls.State heldOut = default,
                              RegressionDisplay display = null,
                              string modelJson = "")
    {
        // Uses the same held-out fallback as Regression, so the stored settings always carry
        // concrete held-out values.
        var h = heldOut ?? NoHeldOut;
        // The stored display state is always serialised with Json(false), matching
        // ExportRegressionText rather than the card form Regression can request.
        StratumNative.SetRegression(_handle, id, responseIdx, numericCsv, categoricalCsv, formulasJson,
            intercept ? 1 : 0, operation, criterion, subsetCap, ciAlpha, referencesJson,
            h.Validation, h.Test, h.Column, (display ?? new RegressionDisplay()).Json(false), modelJson);
    }

    /// <summary>Rows of the analysis's regression tables.</summary>
    public List<RegressionTableRow> RegressionTables(string id)
    {
        // Keyed by analysis id alone, so the rows reflect the settings last stored by
        // SetRegression.
        string json = StratumNative.TakeString(StratumNative.RegressionTablesPtr(_handle, id));
        if (string.IsNullOrEmpty(json)) return new List<RegressionTableRow>();
        // Any parse failure or null result becomes an empty list.
        try { return JsonSerializer.Deserialize<List<RegressionTableRow>>(json, JsonOpts) ?? new List<RegressionTableRow>(); }
        catch { return new List<RegressionTableRow>(); }
    }

    /// <summary>Dataset columns offered for the analysis and query, for the regression window's pickers.</summary>
    public List<RegressionDataColumnChoice> RegressionObservationColumns(string id, string query)
    {
        // query is forwarded unchanged; how it narrows the offered columns is decided by the
        // native side.
        string json = StratumNative.TakeString(StratumNative.RegressionObservationColumnsPtr(_handle, id, query));
        if (string.IsNullOrEmpty(json)) return new List<RegressionDataColumnChoice>();
        // Empty text, a JSON null and parse errors all give an empty list.
        try { return JsonSerializer.Deserialize<List<RegressionDataColumnChoice>>(json, JsonOpts) ?? new List<RegressionDataColumnChoice>(); }
        catch { return new List<RegressionDataColumnChoice>(); }
    }

    /// <summary>
    /// Asks the native side to toggle the table named by key for this analysis. The returned
    /// string, possibly null, goes straight to RegressionDisplay.Parse to build the resulting
    /// display state.
    /// </summary>
    public RegressionDisplay ToggleRegressionTable(string id, string key)
        => RegressionDisplay.Parse(StratumNative.TakeString(StratumNative.RegressionToggleTablePtr(_handle, id, key)));
}
