/*
 * Part of the main window that turns analysis tabs into exportable reports, draws the cards
 * produced by a workflow run, and positions the sidebar's drag indicator. It also opens drill-down
 * analyses as child tabs and adds derived columns to a dataset. Each drill-down looks up an
 * analysis mode by its display name and asks the dataset to record a child analysis under the
 * parent id. Only when both succeed does it hand the new id and title to OpenChildCard.
 * Column-adding paths confirm through a dialog, call the dataset to add the columns, and then go
 * through AfterColumnsAddedTo. That refreshes either the loaded datasheet or, for another dataset,
 * just its column cache and the table list.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text.Json;
using SkiaSharp;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Controls;

namespace StratumWin;

/// <summary>
/// The App Shell: the dataset sidebar (grouped by family), the tabbed datasheet area,
/// and the toolbar. Analyses open as tabs rather than replacing the grid.
/// </summary>
public partial class MainWindow : Window, IMontageHost
{
    /// <summary>The sidebar item a montage was dissolved into, if there is one.</summary>
    private WorkspaceItem? DissolvedSurvivor(string montageId)
    {
        // The native montage lookup runs only while a dataset is loaded. A null id means no
        // survivor, and the sidebar search returns the first WorkspaceItem whose AnalysisId
        // matches, skipping any item of another type.
        string? id = _dataset != null ? MontageApi.DissolvedInto(_dataset.Handle, montageId) : null;
        return id == null ? null : SidebarList.Items.OfType<WorkspaceItem>()
            .FirstOrDefault(w => w.AnalysisId == id);
    }

    /// <summary>
    /// Cards are created synchronously on the calling thread, and only the drawing into them is
    /// deferred to a background-priority dispatcher callback.
    /// </summary>
    internal void DrawWorkflowCharts(IReadOnlyList<WorkflowRunResult.Chart> charts)
    {
        // An empty chart list or no loaded dataset creates no cards and queues nothing.
        if (charts.Count == 0 || _dataset is null) return;
        // Preferences are read once here and captured by the queued action, so every card in this
        // batch draws with the same settings.
        var prefs = Preferences.Load();
        var items = new List<(WorkflowRunResult.Chart, WorkspaceItem)>();
        // A document's cards, gathered where the workflow ran so the sheet can draw just them.
        var documentCards = new Dictionary<WorkflowRunResult.Chart, List<WorkspaceItem>>();
        foreach (var chart in charts)
        {
            // A "Document" chart gets a card for each id in its Ids list, kept aside in
            // documentCards. It still gets its own card on the next line as well, so a document
            // with three ids yields four cards.
            if (chart.Format == "Document")
                documentCards[chart] = chart.Ids.Select(id => WorkflowChartCard(id)).ToList();
            items.Add((chart, WorkflowChartCard(chart.Id)));
        }
        // Draw on the UI thread: the raster crosses to the backdrop's bitmap as one.
        Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new Action(() => DrawWorkflowChartCards(items, documentCards, prefs)));
    }

    /// <summary>
    /// Returns null with no dataset loaded. Otherwise it picks the single-table constructor when
    /// there are no sections and the sectioned one when there are, and only the single-table form
    /// receives AutoTitle. Content that is not an AnalysisPanel is passed as null.
    /// </summary>
    private ReportExportSheet? ReportSheetFor(WorkspaceItem item, ReportExport r)
    {
        if (_dataset is null) return null;
        ReportExportSheet sheet;
        if (r.Sections is null)
            sheet = new ReportExportSheet(_dataset, item.AnalysisId, r.Table ?? new ReportTable(), r.TextExporter,
                _datasetName, item.Title, false, r.AutoTitle, r.Subtitle, false, item.Content as AnalysisPanel);
        else
            sheet = new ReportExportSheet(_dataset, item.AnalysisId, r.Sections, r.TextExporter,
                _datasetName, item.Title, false, null, r.Subtitle, item.Content as AnalysisPanel);
        // Set after either constructor so both branches carry it. In ReportExportInputs only
        // process capability supplies a leading chart, so it is null for every other mode.
        sheet.LeadingChart = r.LeadingChart;
        return sheet;
    }

    /// <summary>
    /// Each case must match both the mode key and the panel type of the tab's content. A key whose
    /// content is some other type falls through to null. The ReportExport arguments are, in order:
    /// export text, current report, sections, auto-title and subtitle.
    /// </summary>
    private ReportExport? ReportExportInputs(WorkspaceItem item)
    {
        switch (item.Mode.Key)
        {
            case "summary" when item.Content is SummaryPanel summary:
                return new ReportExport(summary.ExportText, summary.CurrentReport, null, null, null);
            case "correlation" when item.Content is CorrelationPanel correlation:
                return new ReportExport(correlation.ExportText, correlation.CurrentReport, null,
                    correlation.ReportAutoTitle, null);
            case "frequencies" when item.Content is FrequenciesPanel frequencies:
                return new ReportExport(frequencies.ExportText, frequencies.CurrentReport,
                    ReportExportSections.ForSectionedReport(frequencies.CurrentReportSections, frequencies.CurrentReport),
                    null, frequencies.CurrentReportSubtitle);
            case "missingData" when item.Content is MissingDataPanel missing:
                return new ReportExport(missing.ExportText, missing.CurrentReport,
                    ReportExportSections.ForSectionedReport(missing.CurrentReportSections, missing.CurrentReport),
                    null, missing.CurrentReportSubtitle);
            case "reliability" when item.Content is ReliabilityPanel reliability:
                return new ReportExport(reliability.ExportText, reliability.CurrentReport,
                    ReportExportSections.ForSectionedReport(reliability.CurrentReportSections, reliability.CurrentReport),
                    null, reliability.CurrentReportSubtitle);
            case "differences" when item.Content is DifferencesPanel differences:
                return new ReportExport(differences.ExportText, differences.CurrentReport, null,
                    null, differences.CurrentReportSubtitle);
            case "modelComparison" when item.Content is ModelComparisonPanel comparison:
                return new ReportExport(comparison.ExportText, comparison.CurrentReport, null, null, null);
            case "results" when item.Content is ResultsPanel results:
                return new ReportExport(results.ExportText, results.CurrentReport,
                    ReportExportSections.ForStackedReport(results.CurrentReportSections, results.CurrentReport),
                    null, null);
            // Sections are kept only when there are at least two. A null or single-section list
            // becomes null, so ReportSheetFor builds the plain single-table sheet instead.
            case "contingencyTable" when item.Content is ContingencyPanel contingency:
            {
                var sections = contingency.CurrentReportSections;
                return new ReportExport(contingency.ExportText, contingency.CurrentReport,
                    sections != null && sections.Count > 1 ? sections.ToList() : null,
                    null, contingency.CurrentReportSubtitle);
            }
            case "twoSample" when item.Content is TwoSamplePanel twoSample:
                return new ReportExport(twoSample.ExportText, twoSample.CurrentReport, null,
                    null, twoSample.CurrentReportSubtitle);
            case "pca" when item.Content is PCAPanel pca:
                return new ReportExport(pca.ExportText, pca.CurrentReport,
                    ReportExportSections.ForSectionedReport(pca.CurrentReportSections, pca.CurrentReport),
                    null, null);
            case "correspondence" when item.Content is CorrespondencePanel correspondence:
                return new ReportExport(correspondence.ExportText, correspondence.CurrentReport,
                    ReportExportSections.ForSectionedReport(correspondence.CurrentReportSections, correspondence.CurrentReport),
                    null, correspondence.CurrentReportSubtitle);
            case "clusterCenters" when item.Content is ClusterCentersPanel centers:
                return new ReportExport(centers.ExportText, centers.CurrentReport, null, null, null);
            // Unlike most cases, the sections are copied as they are rather than passed through
            // ReportExportSections. The histogram is attached as the chart that leads the exported
            // sheet.
            case "processCapability" when item.Content is ProcessCapabilityPanel capability:
                return new ReportExport(capability.ExportText, capability.CurrentReport,
                    capability.CurrentReportSections?.ToList(), null, capability.CurrentReportSubtitle)
                {
                    LeadingChart = capability.ExportHistogram
                };
            case "anova" when item.Content is AnovaPanel anova:
                return new ReportExport(anova.ExportText, anova.CurrentReport,
                    ReportExportSections.ForSectionedReport(anova.CurrentReportSections, anova.CurrentReport),
                    null, anova.CurrentReportSubtitle);
            case "anova2" when item.Content is Anova2Panel anova2:
                return new ReportExport(anova2.ExportText, anova2.CurrentReport,
                    ReportExportSections.ForSectionedReport(anova2.CurrentReportSections, anova2.CurrentReport),
                    null, anova2.CurrentReportSubtitle);
            case "manova" when item.Content is ManovaPanel manova:
                return new ReportExport(manova.ExportText, manova.CurrentReport, null, null, null);
            case "repeatedMeasures" when item.Content is RepeatedMeasuresPanel repeated:
                return new ReportExport(repeated.ExportText, repeated.CurrentReport,
                    ReportExportSections.ForSectionedReport(repeated.CurrentReportSections, repeated.CurrentReport),
                    null, repeated.CurrentReportSubtitle);
            // Sections come from the panel's own PrintSections. When there is no subtitle, the fit
            // failure text takes its place, so a failed fit still shows why in the export.
            case "regression" when item.Content is RegressionPanel regression:
                return new ReportExport(regression.ExportText, regression.CurrentReport, regression.PrintSections(),
                    null, regression.CurrentReportSubtitle ?? regression.FitFailure);
        }
        // Reached for any mode key not listed and for a listed key whose content did not match the
        // expected panel type.
        return null;
    }

    /// <summary>
    /// The adorner is created lazily on first use and then reused for every later call.
    /// </summary>
    private void ShowSidebarIndicator(double y)
    {
        if (_sidebarIndicator is null)
        {
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(SidebarList);
            // With no adorner layer above the list, nothing is created or drawn, and the next call
            // tries again.
            if (layer is null) return;
            _sidebarIndicator = new InsertionAdorner(SidebarList);
            layer.Add(_sidebarIndicator);
        }
        _sidebarIndicator.SetY(y);
    }

    /// <summary>
    /// Hiding moves the indicator to y = -1 instead of removing the adorner, and does nothing if it
    /// was never created.
    /// </summary>
    private void HideSidebarIndicator() => _sidebarIndicator?.SetY(-1);

    // ---- drill-down (the "new tab" pattern) ----

    /// <summary>Scatter plot of two columns, chosen from another analysis, as its own tab.</summary>
    public void DrillDownToScatter(Dataset table, string parentId, string xName, string yName)
    {
        // The && short-circuits, so AddScatterChild is never called when the mode name is unknown.
        // The positional pattern fails when the result is null or when either string in it is
        // null, and in that case no tab opens.
        AnalysisMode? mode = Analyses.ByName("Scatter");
        (string analysisId, string title)? made;
        if (mode is not null && (made = table.AddScatterChild(parentId, xName, yName)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Reliability Plot chart for the same columns as a quality-control run, as its own tab.</summary>
    public void DrillDownToReliabilityPlot(Dataset table, string parentId)
    {
        AnalysisMode? mode = Analyses.ByName("Reliability Plot");
        (string analysisId, string title)? made;
        // Only the parent id is passed; the child works out its columns from the parent run inside
        // the dataset.
        if (mode is not null && (made = table.AddReliabilityPlotChild(parentId)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Mosaic chart for a Contingency Table row's two dimensions, as its own tab.</summary>
    public void DrillDownToMosaic(Dataset table, string parentId, string columns, string stacked, bool inclMissing)
    {
        AnalysisMode? mode = Analyses.ByName("Mosaic");
        (string analysisId, string title)? made;
        // The columns and stacked strings are passed through unchanged, and their format is up to
        // AddMosaicChild.
        if (mode is not null && (made = table.AddMosaicChild(parentId, columns, stacked, inclMissing)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Contingency Table for a Mosaic row's cut and dimensions, as its own tab.</summary>
    public void DrillDownToContingency(Dataset table, string parentId, string subGroup, string parameter, bool inclMissing, bool showSparse)
    {
        AnalysisMode? mode = Analyses.ByName("Contingency Table");
        (string analysisId, string title)? made;
        if (mode is not null && (made = table.AddContingencyChild(parentId, subGroup, parameter, inclMissing, showSparse)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>PCA Biplot for a PCA kernel run's settings, as its own tab.</summary>
    public void DrillDownToBiplot(Dataset table, string parentId, string paramsCsv, bool standardise)
    {
        AnalysisMode? mode = Analyses.ByName("PCA Biplot");
        (string analysisId, string title)? made;
        // Biplot and scree drill-downs both pass the parent's parameter CSV and standardise flag
        // unchanged, so the child re-runs the parent's settings.
        if (mode is not null && (made = table.AddBiplotChild(parentId, paramsCsv, standardise)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>PCA Scree Plot for a PCA kernel run's settings, as its own tab.</summary>
    public void DrillDownToScree(Dataset table, string parentId, string paramsCsv, bool standardise)
    {
        AnalysisMode? mode = Analyses.ByName("PCA Scree Plot");
        (string analysisId, string title)? made;
        if (mode is not null && (made = table.AddScreeChild(parentId, paramsCsv, standardise)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Correspondence Map for a Correspondence Analysis run's settings, as its own tab.</summary>
    public void DrillDownToCorrespondenceMap(Dataset table, string parentId, int rowVar, int colVar, bool inclMissing, int frequency)
    {
        AnalysisMode? mode = Analyses.ByName("Correspondence Map");
        (string analysisId, string title)? made;
        // Row and column variables, the missing-value flag and the frequency setting are carried
        // over from the parent run unchanged.
        if (mode is not null && (made = table.AddCorrespondenceMapChild(parentId, rowVar, colVar, inclMissing, frequency)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Correspondence Scree for a Correspondence Analysis run's settings, as its own tab.</summary>
    public void DrillDownToCorrespondenceScree(Dataset table, string parentId, int rowVar, int colVar, bool inclMissing, int frequency)
    {
        AnalysisMode? mode = Analyses.ByName("PCA Scree Plot");
        (string analysisId, string title)? made;
        if (mode is not null && (made = table.AddCorrespondenceScreeChild(parentId, rowVar, colVar, inclMissing, frequency)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Cluster Centers for a K-Mean Cluster run's settings, as its own tab.</summary>
    public void DrillDownToClusterCenters(Dataset table, string parentId)
    {
        AnalysisMode? mode = Analyses.ByName("Cluster Centers");
        (string analysisId, string title)? made;
        // Like the reliability plot, only the parent id is passed, so the settings come from the
        // recorded parent run.
        if (mode is not null && (made = table.AddClusterCentersChild(parentId)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Regression Plot for a Regression analysis's settings, as its own tab — the panel's
    /// current model, the chart's own predictor, and its current scale.</summary>
    public void DrillDownToRegressionPlot(Dataset table, string parentId, RegressionPanel panel, string plotKind, int predictorIdx)
    {
        AnalysisMode? mode = Analyses.ByName("Regression Plot");
        (string analysisId, string title)? made;
        // The model is copied from the panel at the moment of drilling down: response, numeric and
        // categorical predictor lists, formulas, intercept and references. Later changes to the
        // panel do not reach the child tab.
        if (mode is not null && (made = table.AddRegressionPlotChild(parentId, panel.ResponseIdx, panel.NumericCsv, panel.CategoricalCsv, panel.FormulasJson, panel.Intercept, plotKind, predictorIdx, panel.ReferencesJson)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>
    /// Ask for the two names and add the fitted and residual columns. The dialog shows a
    /// suggested name in each case — accepting unchanged is the expected effect of one click,
    /// without hard-wiring it.
    /// </summary>
    private void AddRegressionPredictedColumn(RegressionPanel panel, Dataset table)
    {
        // Generalized models take a separate path. The dataset first supplies the prediction
        // names, and an empty list returns before any dialog appears.
        if (panel.IsGeneralized)
        {
            var glmNames = table.RegressionGlmPredictionNames(panel.AnalysisId);
            if (glmNames.Count == 0) return;
            var glmDlg = new AddGlmPredictionsDialog(glmNames) { Owner = this };
            // The dialog only confirms: AddRegressionGlmPredictions takes just the analysis id. If
            // it adds nothing, the method returns without a message.
            if (glmDlg.ShowDialog() != true) return;
            if (table.AddRegressionGlmPredictions(panel.AnalysisId).Count > 0) AfterColumnsAddedTo(table);
            return;
        }
        // An out-of-range response index, such as -1, falls back to "Y". A response named "Weight"
        // gives suggested names "Weight (fitted)" and "Weight (resid)", each passed through
        // UniqueColumnName.
        string responseName = panel.ResponseIdx >= 0 && panel.ResponseIdx < table.ColumnCount
            ? table.ColumnNames[panel.ResponseIdx] : "Y";
        var dlg = new AddRegressionPredictionDialog(
            table.UniqueColumnName(responseName + " (fitted)"),
            table.UniqueColumnName(responseName + " (resid)")) { Owner = this };
        if (dlg.ShowDialog() != true) return;
        // The names the user confirmed go in together with the full model state: held-out rows,
        // operation, model JSON and analysis id.
        if (table.AddRegressionPredictions(panel.ResponseIdx, panel.NumericCsv, panel.CategoricalCsv,
                panel.FormulasJson, panel.Intercept, dlg.FittedName, dlg.ResidualName,
                panel.ReferencesJson, panel.HeldOut, panel.Operation, panel.ModelJson, panel.AnalysisId).Count == 0)
        {
            // A zero count is treated as a name clash, and no refresh runs.
            MessageBox.Show(this, Loc.T("No columns were added — the names already exist."),
                Loc.T("Add Predicted Values"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        AfterColumnsAddedTo(table);
    }

    /// <summary>Columns added to whichever dataset owns them.</summary>
    private void AfterColumnsAddedTo(Dataset table)
    {
        // When the current dataset owns the columns, the full refresh reloads the grid. For any
        // other dataset, only its column cache is refreshed and AfterTablesChanged is queued on
        // the dispatcher.
        if (ReferenceEquals(table, _dataset)) AfterColumnsAdded();
        else { table.RefreshColumns(); Dispatcher.BeginInvoke((Action)AfterTablesChanged); }
    }

    /// <summary>New columns are ordinary columns afterwards — the datasheet shows them and the
    /// dataset is dirty, so Save offers them with everything else.</summary>
    public void AfterColumnsAdded()
    {
        // With no loaded dataset there is no grid or data state to update.
        if (_dataset is null) return;
        // The grid's cached column list won't know about new columns until told.
        _dataset.RefreshColumns();
        // Datasheet() may be null, for example when no datasheet tab exists. The reload is then
        // skipped, but OnDataChanged still runs.
        Datasheet()?.Load(_dataset);
        // Passing formulasChanged as true tells OnDataChanged to treat the new columns as a
        // formula change as well as a data change.
        OnDataChanged(formulasChanged: true);
    }

    /// <summary>Box-Whisker tab for a Tabulate (or any) subgroup column, with the response
    /// (and optional restriction) carried over exactly.</summary>
    public void DrillDownToBoxWhisker(Dataset table, string parentId, int responseIdx, string groupsCsv,
        int restrictIdx, string restrictValue)
    {
        AnalysisMode? mode = Analyses.ByName("Box-Whisker");
        (string analysisId, string title)? made;
        // The response index, group CSV and optional restriction column and value are forwarded to
        // the child exactly as received.
        if (mode is not null && (made = table.AddBoxWhiskerChild(parentId, responseIdx, groupsCsv, restrictIdx, restrictValue)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>One-Way ANOVA tab on the given response columns and grouping column, as its own tab.</summary>
    public void DrillDownToOneWayAnova(Dataset table, string parentId, string responsesCsv, int subGroupIdx, int minGroupSize, bool robust)
    {
        AnalysisMode? mode = Analyses.ByName("One-Way ANOVA");
        (string analysisId, string title)? made;
        // The subgroup index is turned into its decimal string because AddAnovaChild takes the
        // grouping column as a string.
        if (mode is not null && (made = table.AddAnovaChild(parentId, responsesCsv, subGroupIdx.ToString(), minGroupSize, robust)) is (string id, string title) ok)
            OpenChildCard(table, mode, ok, parentId);
    }

    /// <summary>Adds principal-component scores to the end of the dataset from a PCA run's recorded
    /// settings, asking for how many (and their name and layout) rather than adding directly.</summary>
    private void AddPCAComponents(Dataset table, string analysisId, string paramsCsv, bool standardise, int maxComponents, int retain)
    {
        // The count the PCA kernel would extract under these settings is worked out before the
        // dialog opens, so the dialog can offer it alongside the maximum.
        int kernelExtracted = table.PCAExtractedCount(paramsCsv, standardise, retain);
        var dlg = new AddPrincipalComponentsDialog(maxComponents, kernelExtracted, table) { Owner = this };
        if (dlg.ShowDialog() != true) return;
        // The list returned holds the names of the columns actually added, which is how partial
        // success is detected below.
        List<string> added = table.AddPrincipalComponents(analysisId, paramsCsv, standardise, dlg.Count, dlg.Prefix, dlg.Standardized);
        if (added.Count == 0)
        {
            MessageBox.Show(this, Loc.T("No components were added — the column names already exist."),
                Loc.T("Add Components"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        AfterColumnsAddedTo(table);
        // The refresh has already run by this point. For example, a request for 4 components with
        // one clashing name adds 3, and the message reads "Added 3 of 4".
        if (added.Count < dlg.Count)
            MessageBox.Show(this, Loc.T("Added {0} of {1} components (existing names were skipped).",
                added.Count, dlg.Count),
                Loc.T("Add Components"), MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
