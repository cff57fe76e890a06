/*
 * Builds the visual content for a workspace item by mapping its mode key to a datasheet, an
 * analysis or chart panel, a control chart, a montage or a text card, each constructed over a
 * dataset. When wiring is on, the panels' events are attached to window handlers, so edits,
 * drill-downs and added columns flow back into the window. Workflow-setup cards reuse the same
 * builder without wiring, or get a locked-feature panel when the licence locks the analysis.
 * Reports, placeholders and error messages are produced by small helpers that return elements for
 * the detail area.
 */
using System;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;
using Microsoft.Win32;
using Microsoft.Web.WebView2.Core;

using DataTable = StratumWin.Native.Dataset;

namespace StratumWin
{
    public partial class MainWindow : Window, IMontageHost
    {
        /// <summary>
        /// Builds over `on` when given, else the current dataset; `home` names the table that
        /// receives added columns and defaults to the table being built on. With `wired` false no
        /// handlers are attached. Only panel creation and wiring sit inside the try below, so the
        /// earlier analysis registration is not covered by the error placeholder.
        /// </summary>
        private object BuildContent(WorkspaceItem item, DataTable on = null, bool wired = true, DataTable home = null)
        {
            DataTable t = on ?? _dataset;
            // With neither a supplied table nor a current dataset, a placeholder is returned and
            // no analysis id is registered.
            if (t == null) return MakePlaceholder(Loc.T("Open a dataset to begin."));

            // An item for an analysis mode (not the datasheet) with no engine id yet gets one
            // registered on the table first, so every panel below is constructed with a real id. An
            // empty id from AddAnalysis leaves the item unchanged and the panel receives the empty id.
            if (item.AnalysisId.Length == 0 && item.Mode.Kind != AnalysisKind.None && !item.IsDataSheet)
            {
                string id = t.AddAnalysis(item.Mode.Name);
                if (id.Length > 0) item.AnalysisId = id;
            }

            // Captured by the column-adding handlers below, so new columns go to `home` rather
            // than `t` whenever both are given.
            var owner = home ?? t;
            try
            {
                // Create is called here, inside the try, so any panel constructor that throws is
                // turned into the error placeholder in the catch.
                object content = Create();
                // Only AnalysisPanel instances get the title and change wiring; the datasheet,
                // error placeholders and other content skip this block.
                if (wired && content is AnalysisPanel panel)
                {
                    FollowCardTitle(item);
                    // The sidebar title is derived from the item's base title after
                    // FollowCardTitle has run for this item.
                    item.Title = panel.SidebarTitle(item.BaseTitle);
                    // The lambdas capture this item and panel, so each handler knows which card
                    // raised the event.
                    panel.Changed += () => OnAnalysisPanelChanged(item, panel);
                    panel.DataColumnsAdded += () => OnDataColumnsAdded(owner);
                    panel.PreviewChanged += () => OnPreviewChanged(item);
                }
                return content;

                object Create()
                {
                // Unknown keys fall to the default branch, which yields an error placeholder and
                // not an exception.
                switch (item.Mode.Key)
                {
                    case "grid":
                    {
                        // The datasheet loads the table directly; its eight handlers are attached
                        // only when wired, so an unwired datasheet reports no edits, sorts or
                        // selections to the window.
                        var dv = new DatasheetView();
                        dv.Load(t);
                        if (wired) dv.DataChanged += OnDatasheetDataChanged;
                        if (wired) dv.UnsavedStateMayHaveChanged += NoteUnsavedStateMayHaveChanged;
                        if (wired) dv.RowMarksChanged += OnRowMarksChanged;
                        if (wired) dv.SortChangedByCommand += RecordSortInScript;
                        if (wired) dv.RowStylesChanged += OnRowStylesChanged;
                        if (wired) dv.RowSelectionChanged += OnRowSelectionChanged;
                        if (wired) dv.FilterRequested += ShowFilterInspector;
                        if (wired) dv.FollowUpReported += ReportFollowUp;
                        return dv;
                    }
                    case "summary":
                    {
                        var sp = new SummaryPanel(t, item.AnalysisId);
                        if (wired) sp.DatasetRequested += LoadDerivedTable;
                        return sp;
                    }
                    case "correlation":
                    {
                        var cp = new CorrelationPanel(t, item.AnalysisId);
                        if (wired) cp.DrillDownRequested += DrillPairMarks;
                        return cp;
                    }
                    case "modelComparison": return new ModelComparisonPanel(t, item.AnalysisId);
                    case "results": return new ResultsPanel(t, item.AnalysisId);
                    case "differences":
                    {
                        var dp = new DifferencesPanel(t, item.AnalysisId);
                        if (wired) dp.MosaicDrillRequested += DrillMosaicCell;
                        if (wired) dp.ContingencyDrillRequested += DrillContingencyCell;
                        return dp;
                    }
                    case "frequencies": return new FrequenciesPanel(t, item.AnalysisId);
                    case "missingData": return new MissingDataPanel(t, item.AnalysisId);
                    case "reliability":
                    {
                        var rp = new ReliabilityPanel(t, item.AnalysisId);
                        if (wired) rp.PlotDrillRequested += DrillReliabilityItems;
                        return rp;
                    }
                    case "contingencyTable": return new ContingencyPanel(t, item.AnalysisId);
                    case "twoSample": return new TwoSamplePanel(t, item.AnalysisId);
                    case "pca":
                    {
                        var pp = new PCAPanel(t, item.AnalysisId);
                        if (wired) pp.BiplotDrillRequested += DrillBiplotPoints;
                        if (wired) pp.ScreeDrillRequested += DrillScreeFactor;
                        if (wired) pp.AddComponentsRequested += AddComponentColumns;
                        return pp;
                    }
                    case "correspondence":
                    {
                        var co = new CorrespondencePanel(t, item.AnalysisId);
                        if (wired) co.MapDrillRequested += DrillCorrespondenceMap;
                        if (wired) co.ScreeDrillRequested += DrillCorrespondenceScree;
                        return co;
                    }
                    case "processCapability": return new ProcessCapabilityPanel(t, item.AnalysisId);
                    case "regression":
                    {
                        var reg = new RegressionPanel(t, item.AnalysisId);
                        if (wired) reg.PlotDrillRequested += AddScatterWithFit;
                        // Captures both the panel and owner, so the predicted column is added to
                        // the owner table from this panel's results.
                        if (wired) reg.AddPredictedColumnRequested += () => AddRegressionPredictedColumn(reg, owner);
                        return reg;
                    }
                    case "regressionPlot": return new RegressionPlotPanel(t, item.AnalysisId);
                    case "anova":
                    {
                        var ap = new AnovaPanel(t, item.AnalysisId);
                        if (wired) ap.BoxWhiskerDrillRequested += AddBoxWhiskerForCell;
                        return ap;
                    }
                    case "anova2":
                    {
                        var ap = new Anova2Panel(t, item.AnalysisId);
                        if (wired) ap.BoxWhiskerDrillRequested += AddBoxWhiskerForCell;
                        return ap;
                    }
                    case "manova":
                    {
                        var mp = new ManovaPanel(t, item.AnalysisId);
                        if (wired) mp.AnovaDrillRequested += DrillManovaCell;
                        return mp;
                    }

                    case "repeatedMeasures": return new RepeatedMeasuresPanel(t, item.AnalysisId);

                    // Charts
                    case "histogram": return new HistogramPanel(t, item.AnalysisId);
                    case "boxWhisker": return new BoxWhiskerPanel(t, item.AnalysisId);
                    case "violin": return new ViolinPanel(t, item.AnalysisId);
                    case "density": return new DensityPanel(t, item.AnalysisId);
                    case "ecdf": return new ECDFPanel(t, item.AnalysisId);
                    case "dotStrip": return new DotStripPanel(t, item.AnalysisId);
                    case "scatter": return new ScatterPanel(t, item.AnalysisId);
                    case "bubble": return new BubblePanel(t, item.AnalysisId);
                    case "qqPlot": return new QQPlotPanel(t, item.AnalysisId);
                    case "barChart": return new BarPanel(t, item.AnalysisId);
                    // Bar chart, dot plot and dumbbell all use BarPanel, distinguished only by the
                    // optional flags passed here and on the next line.
                    case "dotPlot": return new BarPanel(t, item.AnalysisId, true);
                    case "dumbbell": return new BarPanel(t, item.AnalysisId, false, true);
                    case "slopegraph": return new SlopegraphPanel(t, item.AnalysisId);
                    case "parallelPlot": return new ParallelPlotPanel(t, item.AnalysisId);
                    case "trend": return new TrendPanel(t, item.AnalysisId);
                    case "mosaic": return new MosaicPanel(t, item.AnalysisId);
                    case "pie": return new PiePanel(t, item.AnalysisId);
                    case "treemap": return new TreemapPanel(t, item.AnalysisId);
                    case "heatmap": return new HeatmapPanel(t, item.AnalysisId);
                    case "contourPlot": return new ContourPlotPanel(t, item.AnalysisId);
                    case "pareto": return new ParetoPanel(t, item.AnalysisId);
                    case "scree": return new ScreePanel(t, item.AnalysisId);
                    case "reliabilityPlot": return new ReliabilityPlotPanel(t, item.AnalysisId);
                    case "biplot": return new BiplotPanel(t, item.AnalysisId);
                    case "correspondenceMap": return new CorrespondenceMapPanel(t, item.AnalysisId);
                    case "decisionTree": return new DecisionTreePanel(t, item.AnalysisId);
                    // Random forest and boosted trees share EnsemblePanel, selected by is_forest.
                    case "randomForest": return new EnsemblePanel(t, item.AnalysisId, is_forest: true);
                    case "boostedTrees": return new EnsemblePanel(t, item.AnalysisId, is_forest: false);
                    case "clustering":
                    {
                        var cp = new ClusteringPanel(t, item.AnalysisId);
                        // The cluster-column request is handled by the panel itself and not by a
                        // window handler.
                        if (wired) cp.AddClusterColumnRequested += () => cp.AddClusterColumnFromDrawer();
                        if (wired) cp.ClusterCentersDrillRequested += DrillClusterMembership;
                        return cp;
                    }
                    case "clusterCenters": return new ClusterCentersPanel(t, item.AnalysisId);

                    // Control charts
                    case "xbarChart": case "imrChart": case "pChart": case "cChart": case "ewmaChart": case "cusumChart": return new ControlChartPanel(t, item.AnalysisId, item.Mode.Key);

                    case "montage":
                    {
                        // When building over a table other than the current dataset, the montage
                        // gets its own SetupMontageHost for that table; otherwise the window acts
                        // as host. Comparing `on` rather than `t` means a null `on` always selects
                        // the window.
                        SetupMontageHost setup = on != null && on != _dataset ? new SetupMontageHost(this, on) : null;
                        var mp = new MontagePanel(t, item.AnalysisId, setup ?? (IMontageHost)this);
                        // The host exists before the panel, so its Panel reference can only be
                        // filled in after the panel is constructed.
                        if (setup != null) setup.Panel = mp;
                        if (wired) mp.SelectionChanged += () => {
                            // Context availability is refreshed only when this montage is the one
                            // currently in front; selection changes in other montages are ignored.
                            if (ReferenceEquals(MontageInFront, mp)) UpdateContextAvailability();
                        };
                        return mp;
                    }

                    case "text": return new TextCardPanel(t, item.AnalysisId);

                    default:
                        return MakeErrorPlaceholder(Loc.T("“{0}” isn’t available in this version of Stratum.", item.Mode.DisplayName));
                }
                }
            }
            catch (Exception ex)
            {
                // A panel that cannot be built shows an error in its place.
                return MakeErrorPlaceholder(Loc.T("{0}: this analysis could not be displayed.\n\n{1}", item.Mode.DisplayName, ex.Message));
            }
        }

        /// <summary>
        /// The content area for a workflow-setup card. When the licence locks the analysis, returns a LockedFeaturePanel;
        /// otherwise the analysis content, without event wiring.
        /// </summary>
        internal object BuildWorkflowSetupCard(DataTable table, string mode, string analysisId)
        {
            // An unknown mode name throws InvalidOperationException carrying the mode; this
            // happens before BuildContent, so it is not caught there.
            var item = new WorkspaceItem(Analyses.ByName(mode) ?? throw new InvalidOperationException(mode), mode,
                                         analysisId);
            // A non-null licence means the analysis is locked for it, and the locked panel is
            // returned without building the analysis.
            var lock_licence = this.LockingLicence(item);
            if (lock_licence != null) return LockedFeaturePanel.Build(lock_licence, item.Mode, this);
            // Built unwired and without `home`, so column-adding handlers would target the given
            // table; no window handlers are attached here.
            return BuildContent(item, table, false);
        }

        /// <summary>One of the engine's reports, rendered over the dataset.</summary>
        private object MakeReport(string mode)
        {
            // A null report means the engine had too little data, and a placeholder is shown
            // instead.
            var t = _dataset.Report(mode);
            if (t == null) return MakePlaceholder(Loc.T("Not enough data for this report."));
            var v = new ReportView();
            v.Load(t);
            return v;
        }

        private void ShowPlaceholder(string text)
        {
            // Replaces whatever the detail host currently shows.
            DetailHost.Content = MakePlaceholder(text);
        }

        private static UIElement MakePlaceholder(string text) => EmptyState.Make(text);

        private static UIElement MakeErrorPlaceholder(string text)
        {
            // The font size follows the interface scale, for example 14 at scale 1 and 17.5 at
            // scale 1.25; text is centred and wraps, so long exception messages stay readable.
            return new System.Windows.Controls.TextBlock
                {
                    Text = text,
                    Foreground = Brushes.Gray,
                    FontSize = 14 * StratumTheme.InterfaceScale,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
        }
    }
}
