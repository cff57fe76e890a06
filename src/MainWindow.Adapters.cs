using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Onboarding;
using StratumWin.Panels;

namespace StratumWin;

/// <summary>What the panels' events reach: the card's changes, the drill-downs (each from the panel
/// in front to its <c>DrillDownTo…</c>), and the Ask panel's and the walk-through's hooks.</summary>
public partial class MainWindow
{
    /// <summary>A card's model changed: its title follows, its thumbnail and those of the cards that
    /// read it (comparisons, drill-down children, its montage) are redrawn, and the workbook may be
    /// unsaved.</summary>
    private void OnAnalysisPanelChanged(WorkspaceItem item, AnalysisPanel panel)
    {
        FollowCardTitle(item);
        item.Title = panel.SidebarTitle(item.BaseTitle);
        GenerateThumbnail(item);
        MarkComparisonsStale(item);
        MarkDrillChildrenStale(item);
        RegenerateMontagePictureOf(item);
        RefreshCardFilterChrome();
        NoteUnsavedStateMayHaveChanged();
    }

    /// <summary>A panel added columns to the table that owns its card.</summary>
    private void OnDataColumnsAdded(Dataset owner) => AfterColumnsAddedTo(owner);

    /// <summary>A card's picture changed without a model change.</summary>
    private void OnPreviewChanged(WorkspaceItem item) => GenerateThumbnail(item);

    /// <summary>A report made a table of its own (the engine's table of the summary stored under
    /// <paramref name="analysisId"/>): it opens in a new window, unsaved.</summary>
    private void LoadDerivedTable(Dataset table, string analysisId)
    {
        nint handle = StratumNative.SummaryCreateDataset(table.Handle, analysisId);
        if (handle == nint.Zero) return;
        var made = Dataset.FromHandle(handle);
        var window = new MainWindow();
        window.OpenDataset(made, made.Name, true);
        window.Show();
    }

    /// <summary>A sort by command changed the table: the workflow pane shows what was recorded.</summary>
    private void RecordSortInScript()
    {
        _workflowPanel?.Poll();
        NoteUnsavedStateMayHaveChanged();
    }

    /// <summary>The pane shown or its montage's selected pane changed: the inspector, hints, organise
    /// pane and rows line follow the card in front.</summary>
    private void UpdateContextAvailability()
    {
        _organizePanel?.SetCard(InspectorCardId(), false);
        UpdateInspectorButton();
        UpdateHintsButton();
        UpdateCardRowsStrip();
    }

    /// <summary>The panel a drill-down came from: the card in front, or its montage's selected pane.</summary>
    private AnalysisPanel? DrillSource() =>
        CurrentPanel() is MontagePanel montage ? montage.SelectedPanePanel : CurrentPanel();

    /// <summary>The card id a drill-down's child hangs under; null when no card is in front.</summary>
    private string? DrillParent() => DrillSource()?.AnalysisId is { Length: > 0 } id ? id : null;

    private void DrillPairMarks(string rowVariable, string columnVariable)
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToScatter(ds, parent, columnVariable, rowVariable);
    }

    private void DrillMosaicCell(string columns, string stacked, bool inclMissing)
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToMosaic(ds, parent, columns, stacked, inclMissing);
    }

    private void DrillContingencyCell(string subGroup, string parameter, bool inclMissing, bool showSparse)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            DrillDownToContingency(ds, parent, subGroup, parameter, inclMissing, showSparse);
    }

    private void DrillReliabilityItems()
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToReliabilityPlot(ds, parent);
    }

    private void DrillBiplotPoints(string paramsCsv, bool standardise)
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToBiplot(ds, parent, paramsCsv, standardise);
    }

    private void DrillScreeFactor(string paramsCsv, bool standardise)
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToScree(ds, parent, paramsCsv, standardise);
    }

    private void AddComponentColumns(string paramsCsv, bool standardise, int maxComponents, int retain)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            AddPCAComponents(ds, parent, paramsCsv, standardise, maxComponents, retain);
    }

    private void DrillCorrespondenceMap(int rowVar, int colVar, bool inclMissing, int frequency)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            DrillDownToCorrespondenceMap(ds, parent, rowVar, colVar, inclMissing, frequency);
    }

    private void DrillCorrespondenceScree(int rowVar, int colVar, bool inclMissing, int frequency)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            DrillDownToCorrespondenceScree(ds, parent, rowVar, colVar, inclMissing, frequency);
    }

    private void AddScatterWithFit(string plotKind, int predictorIdx)
    {
        if (_dataset is { } ds && DrillSource() is RegressionPanel regression && DrillParent() is { } parent)
            DrillDownToRegressionPlot(ds, parent, regression, plotKind, predictorIdx);
    }

    private void AddBoxWhiskerForCell(int responseIdx, string groupsCsv, int restrictIdx, string restrictValue)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            DrillDownToBoxWhisker(ds, parent, responseIdx, groupsCsv, restrictIdx, restrictValue);
    }

    private void DrillManovaCell(string responsesCsv, int subGroupIdx, int minGroupSize, bool robust)
    {
        if (_dataset is { } ds && DrillParent() is { } parent)
            DrillDownToOneWayAnova(ds, parent, responsesCsv, subGroupIdx, minGroupSize, robust);
    }

    private void DrillClusterMembership()
    {
        if (_dataset is { } ds && DrillParent() is { } parent) DrillDownToClusterCenters(ds, parent);
    }

    /// <summary>An Ask offer accepted: a data card opens its command's dialog on its columns, with the
    /// step that follows it (a stack's follow-up and setup, a derived column's plan and planned name),
    /// whose line comes back to the Ask panel; any other card opens the guide on the answer it names.</summary>
    private void AcceptAskOffer(AskCard card)
    {
        if (_dataset is not { } ds || string.IsNullOrEmpty(card.DataCommand))
        {
            OpenGuideMe(card);
            return;
        }
        var seed = (card.Measures ?? new List<string>()).Select(ds.ColumnIndex).Where(i => i >= 0).ToList();
        if (card.DataCommand == "stackColumns")
            new Controls.StackColumnsDialog(ds, seed, card.FollowUp, ReportFollowUp, card.Stack) { Owner = this }.ShowDialog();
        else if (card.DataCommand == "addColumn")
        {
            if (new Controls.AddColumnDialog(ds, card.Derive?.Then, card.Derive?.Name, ReportFollowUp, card.Derive?.Expression) { Owner = this }.ShowDialog() == true)
                AfterColumnsAdded();
        }
        else if (seed.Count > 0) Datasheet()?.RunColumnsCommand(card.DataCommand, seed);
        else Datasheet()?.RunColumnsCommand(card.DataCommand);
    }

    /// <summary>The Ask panel made cards: the sidebar takes them and the first is shown.</summary>
    private void OnAskCardBuilt(IReadOnlyList<string> built)
    {
        SyncSidebarToEngineOrder();
        if (built.Count > 0) TourShowCard(built[0], changed: true);
    }

    /// <summary>The Ask panel's door to the list of questions: the guide, from its intents.</summary>
    private void GuideMeListDoor() => OpenGuideMe();

    /// <summary>The card on screen, for the Ask panel: its id and title; empty when none.</summary>
    private (string Analysis, string Title) CurrentCardSummary() =>
        SidebarList.SelectedItem is WorkspaceItem { IsDataSheet: false } item
            ? (item.AnalysisId, item.Title)
            : ("", "");

    /// <summary>
    /// Docks the walk-through for the table in the given flavour (after running the first analysis
    /// when the engine says the tour does), with its spotlight; it ends by being finished or closed.
    /// </summary>
    private void PresentWalkThrough(WalkThroughFlavor flavor)
    {
        if (_dataset is not { } ds) return;
        if (_walkThroughActive) CloseWalkThrough();
        bool autoRan = OnboardingTourStart.AutoRunsFirstAnalysis(ds.IsSample, ds.Analyses().Count > 0)
                       && AutoRunFirstAnalysis();
        var view = new WalkThroughView(ds, flavor, autoRan);
        view.ShowCardRequested += id => TourShowCard(id, changed: false);
        view.CardsBuilt += OnTourCardsBuilt;
        view.Finished += completed =>
        {
            App.License?.NoteOnboarding(completed ? ExploreEvent.OnboardingCompleted : ExploreEvent.OnboardingDismissed, null);
            CloseWalkThrough();
        };
        _walkThroughActive = true;
        WalkThroughDockHost.Child = view;
        UpdateWalkThroughDockVisibility();
        AttachTourSpotlight(view);
        view.Start();
        GrowForDockedRail();
        App.License?.NoteOnboarding(ExploreEvent.OnboardingShown, WalkThroughView.FlavorToken(flavor));
    }
}
