/*
 * Runs the main window's Ask Stratum dock, the walk-through and its spotlight, the sidebar of
 * analysis cards and the window's open and close lifecycle. OpenDataset tears down the per-dataset
 * docks and panels, binds the new document and then decides whether to present the walk-through.
 * Every way of adding a card ends in the three-argument AddAnalysis, which selects the new row;
 * the selection then reaches ShowItem, which either shows a licence lock or builds the card's
 * content lazily. The methods share state through fields such as _dataset, _document, _askPanel,
 * _walkThroughActive and _tourSpotlight. Closing passes through cell-edit, workflow and
 * unsaved-change prompts, and any of them can cancel it; OnClosed then disposes the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Onboarding;
using StratumWin.Panels;
using StratumWin.Theme;

namespace StratumWin;

public partial class MainWindow : Window, IMontageHost
{
    private void About_Click(object sender, RoutedEventArgs e) => AppMenuCommands.ShowAbout(this);
    private void CheckForUpdates_Click(object sender, RoutedEventArgs e) => AppMenuCommands.CheckForUpdates();

    /// <summary>A row that opens the Ask Stratum panel.</summary>
    private UIElement GuideMeRow()
    {
        var row = new Button
        {
            Content = new TextBlock
            {
                Text = Loc.T("Ask Stratum"),
                FontWeight = FontWeights.Medium,
            },
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(4, 2, 4, 2),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
        };
        // The Add-analysis popup is closed before the dock opens. FocusComposer is skipped when
        // there is no panel, as happens when ShowAskDock returned early because no dataset is
        // open.
        row.Click += (_, _) =>
        {
            if (_addPopup is not null) _addPopup.IsOpen = false;
            ShowAskDock();
            _askPanel?.FocusComposer();
        };
        return row;
    }

    private void AskButton_Click(object sender, RoutedEventArgs e)
    {
        // With no dataset the toggle is pushed back to unchecked, so the button never looks on
        // while the dock stays hidden.
        if (_dataset is null)
        {
            AskButton.IsChecked = false;
            return;
        }
        // The toggle has already flipped IsChecked by the time this runs, so the dock simply
        // follows its new value.
        if (AskButton.IsChecked == true) ShowAskDock();
        else HideAskDock();
    }

    private void ShowAskDock()
    {
        if (_dataset is null) return;
        // The panel is built once and reused across hide and show. OpenDataset sets _askPanel to
        // null, so the next show builds a panel bound to the newly opened dataset.
        if (_askPanel is null)
        {
            _askPanel = new AskPanel(_dataset);
            if (_document is not null)
            {
                _askPanel.SwitchTable(_dataset, TableNameOf, _document.Tabs.ShowsStrip);
            }
            // Handlers are attached only when the panel is created, so repeated show and hide
            // cycles don't stack duplicate subscriptions.
            _askPanel.CloseRequested += HideAskDock;
            _askPanel.OfferAccepted += AcceptAskOffer;
            _askPanel.CardsBuilt += OnAskCardBuilt;
            _askPanel.TableChanged += AfterColumnsAdded;
            _askPanel.ListDoorChosen += GuideMeListDoor;
            _askPanel.OnScreenCard = CurrentCardSummary;
        }
        AskDockHost.Content = _askPanel;
        AskDockHost.Visibility = Visibility.Visible;
        AskButton.IsChecked = true;
        AskButton.ToolTip = Loc.T("Hide Ask Stratum Panel");
    }

    /// <summary>
    /// Only the host is collapsed; _askPanel and the host content stay, so reopening shows the same
    /// panel state.
    /// </summary>
    private void HideAskDock()
    {
        AskButton.IsChecked = false;
        AskButton.ToolTip = Loc.T("Show Ask Stratum Panel");
        AskDockHost.Visibility = Visibility.Collapsed;
    }

    private void ReportFollowUp(AskFollowUpMade made)
    {
        // The report goes to the panel whatever table the follow-up touched. The card refresh
        // below happens only for the currently bound table.
        _askPanel?.ShowFollowUpReport(made.Line, made.MadeIn, made.MadeCard);

        if (_dataset is null) return;
        // The card is refreshed only when the follow-up was made in the table with the same handle
        // as _dataset. A follow-up in another table, or one that named no card, is reported and
        // nothing more.
        if (made.MadeIn is not { } table || table.Handle != _dataset.Handle) return;
        var changed = made.MadeCard;
        if (changed is null || changed.Length == 0) return;
        // The sidebar is brought into engine order before TourShowCard looks the card up. Passing
        // changed: true re-checks the unsaved state.
        SyncSidebarToEngineOrder();
        TourShowCard(changed, changed: true);
    }

    /// <summary>Replays a banked accept-and-run step.</summary>
    internal void RunPreparingStep(string dataCommand, string stepToken, IReadOnlyList<string> measures, string? followUp)
    {
        // The stored step is rebuilt as a "data" card and goes through the same accept path as an
        // offer taken in the Ask panel. An empty followUp becomes null, and the measures are
        // copied into a new list.
        AcceptAskOffer(new AskCard
        {
            Kind = "data",
            DataCommand = dataCommand,
            Measures = measures.ToList(),
            FollowUp = string.IsNullOrEmpty(followUp) ? null : followUp,
            Stack = Dataset.StackSetup(stepToken),
        });
    }

    private void OpenGuideMe(AskCard? accepted = null)
    {
        if (_dataset is null)
        {
            MessageBox.Show(this, Loc.T("Open a dataset first."), Loc.T("No dataset"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        var dialog = new GuideMeDialog(_dataset, this, accepted);
        // Nothing changes unless the modal dialog returns true and reports at least one created
        // analysis.
        if (dialog.ShowDialog() != true) return;
        if (dialog.CreatedAnalysisIds.Count == 0) return;

        WorkspaceItem? firstNew = null;
        // Ids and mode names are paired by index, and the loop stops at the shorter list. With 3
        // ids and 2 modes, only the first two are used. Unknown mode names are skipped without a
        // row.
        for (var i = 0; i < dialog.CreatedAnalysisIds.Count; i++)
        {
            if (i >= dialog.CreatedAnalysisModes.Count) break;
            var mode = Analyses.ByName(dialog.CreatedAnalysisModes[i]);
            if (mode is null) continue;
            var item = CardItem(mode, dialog.CreatedAnalysisIds[i]);
            AddCardRow(item);
            // Remembers the first card that actually got a row, so that card is the one selected
            // after the loop.
            firstNew ??= item;
            App.License?.NoteAnalysisRun(mode.Name);
            GenerateThumbnail(item);
        }
        if (firstNew is null) return;
        SidebarList.SelectedItem = firstNew;
        NoteUnsavedStateMayHaveChanged();
    }

    private static TextBlock SectionHeaderBlock(string title)
    {
        return new TextBlock
        {
            Text = SectionHeading.Text(title),
            FontSize = SectionHeading.FontSize,
            FontWeight = FontWeights.SemiBold,
            Foreground = SectionHeading.Brush,
            Margin = new Thickness(14, 7, 14, 2),
        };
    }

    private void RefreshSectionHeadings()
    {
        // Exactly one item, the first shown item that isn't the data sheet, gets the
        // first-analysis mark. If no item qualifies, every mark is cleared.
        var firstChart = SidebarList.Items.OfType<WorkspaceItem>()
            .FirstOrDefault(w => !w.IsDataSheet && w.IsShown);
        foreach (var wi in SidebarList.Items.OfType<WorkspaceItem>())
        {
            wi.IsFirstAnalysis = ReferenceEquals(wi, firstChart);
        }
    }

    /// <summary>Keeps section headings valid as cards are added, removed or reordered.</summary>
    private void WatchSectionHeadings()
    {
        ((System.Collections.Specialized.INotifyCollectionChanged)SidebarList.Items).CollectionChanged +=
            (_, _) => Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // The handler defers this at Background priority, so it runs after the
                    // collection change has finished rather than inside the change notification.
                    RefreshSectionHeadings();
                    UpdateWalkThroughDockVisibility();
                }), DispatcherPriority.Background);
    }

    /// <summary>A group heading in the Add-analysis panel: glyph + title.</summary>
    private FrameworkElement GroupHeaderRow(string glyphKey, string title)
    {
        // The glyph sits in an 18-wide border so titles line up across rows. The 14 left margin
        // matches a mode row's unindented padding.
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(14, 4, 14, 2) };
        panel.Children.Add(new Border
        {
            Width = 18,
            Child = AnalysisGlyphs.Icon(glyphKey, 14),
        });
        panel.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 13 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        });
        return panel;
    }

    /// <summary>A clickable analysis entry in the Add-analysis panel: glyph + title.</summary>
    private FrameworkElement ModeRow(AnalysisMode mode, bool indent)
    {
        // The icon size (13) and the 18-wide slot match the group header, so mode titles align
        // under group titles.
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(new Border
        {
            Width = 18,
            Child = AnalysisGlyphs.Icon(mode.Key, 13),
        });
        panel.Children.Add(new TextBlock
        {
            Text = mode.DisplayName,
            FontSize = 13 * StratumTheme.InterfaceScale,
            Margin = new Thickness(9, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        });
        // Tag carries the mode, and the click handler reads it back from the sender. The left
        // padding is 22 when indented and 14 otherwise, which puts nested entries inside their
        // group heading.
        var item = new Button
        {
            Content = panel,
            Tag = mode,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(indent ? 22 : 14, 6, 8, 6),
            Cursor = Cursors.Hand,
        };
        item.Click += (s, _) =>
        {
            // The popup closes before the card is added, so it does not cover the card that
            // AddAnalysis selects.
            if (_addPopup is not null) _addPopup.IsOpen = false;
            AddAnalysis((AnalysisMode)((Button)s!).Tag);
        };
        return item;
    }

    public void OpenDataset(Dataset ds, string fileName, bool markDirty = false)
    {
        // Panels are released while the sidebar still holds the old cards, before the old document
        // can be disposed.
        ReleaseAllPanels();
        // Reuses the document that owns the dataset; Document.Of is used only when the dataset has
        // no owner.
        var doc = ds.Owner ?? Document.Of(ds);
        // Disposes the old document only when it differs from this one. If the same document were
        // disposed, the dataset being opened would go with it.
        if (!ReferenceEquals(_document, doc))
        {
            _document?.Dispose();
        }
        _document = doc;
        _selectedCardByTable.Clear();
        _foldedAliasTables.Clear();
        // Only a .stratum path is kept, compared case-insensitively. "q3.STRATUM" is kept, while
        // "sales.csv" gives null, so a later save from close asks for a path.
        _filePath = fileName.EndsWith(".stratum", StringComparison.OrdinalIgnoreCase) ? fileName : null;
        _workflowPanel = null;
        StratumNative.WorkflowCardSetupsForget();
        WorkflowButton.IsChecked = false;
        WorkflowDockHost.Content = null;
        WorkflowDockHost.Visibility = Visibility.Collapsed;
        // Each dock's panel is dropped and its host emptied, so the Ask, workflow and organize
        // panels are rebuilt for the new dataset when next shown.
        _askPanel = null;
        AskButton.IsChecked = false;
        AskButton.ToolTip = Loc.T("Show Ask Stratum Panel");
        AskDockHost.Content = null;
        AskDockHost.Visibility = Visibility.Collapsed;
        _organizePanel = null;
        OrganizeButton.IsChecked = false;
        OrganizeDockHost.Content = null;
        OrganizeDockHost.Visibility = Visibility.Collapsed;
        BindCurrentTable();
        _datasetName = Path.GetFileNameWithoutExtension(fileName);
        // The dataset is marked edited before RefreshUnsavedIndicator, so the indicator reflects
        // the mark.
        if (markDirty) ds.MarkEdited();
        RefreshUnsavedIndicator();
        RefreshTableStrip();
        UpdateExploreBanner();
        // A true result means a saved frame was applied, and GrowForDockedRail then leaves the
        // window alone. Without a saved frame, the size comes from the display.
        if (WindowPlacement.Apply(this, ds.GetWindowFrame()))
        {
            _userPositionedWindow = true;
        }
        else
        {
            PlaceFromDisplay();
        }
        // The walk-through is considered last, after the table is bound and the window is placed.
        MaybePresentWalkThrough();
        WelcomeWindow.NoteDatasetsChanged();
        WorkflowScripts.PublishOpenTables();
    }

    /// <summary>Presents the walk-through when one is pending or onboarding should open on its own.</summary>
    private void MaybePresentWalkThrough()
    {
        if (_dataset is null)
        {
            return;
        }
        var license = App.License;
        if (license is null)
        {
            return;
        }
        // A pending request wins over the automatic rules. It is cleared first, so it fires for
        // one dataset only.
        if (App.PendingTourOnNextDataset)
        {
            App.PendingTourOnNextDataset = false;
            PresentWalkThrough(WalkThroughView.FlavorFor(license));
            return;
        }
        if (!license.ShouldAutoPresentOnboarding)
        {
            return;
        }
        // When exploring, only the sample triggers it. When licensed, only a Standard edition on a
        // non-sample dataset does. Every other gate kind never presents it automatically.
        var present = license.Gate.Kind switch
        {
            LicenseGate.GateKind.Exploring => _dataset.IsSample,
            LicenseGate.GateKind.Licensed => license.Edition == LicenseEdition.Standard && !_dataset.IsSample,
            _ => false,
        };
        if (!present)
        {
            return;
        }
        PresentWalkThrough(WalkThroughView.FlavorFor(license));
    }

    /// <summary>Tells a presenting walk-through that the data may have changed.</summary>
    private void NotifyTourDataMayHaveChanged()
    {
        // Does nothing unless a tour is active and the dock actually holds a WalkThroughView.
        if (!_walkThroughActive || WalkThroughDockHost.Child is not WalkThroughView view)
        {
            return;
        }
        view.DataMayHaveChanged();
    }

    /// <summary>Puts the spotlight under the walk-through, once the main window has loaded.</summary>
    private void AttachTourSpotlight(WalkThroughView view)
    {
        // Any existing adorner is removed first, so at most one spotlight is attached.
        DetachTourSpotlight();
        if (WindowRoot.IsLoaded)
        {
            // The work is deferred to Loaded priority so it runs after pending layout.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The tour may have closed before this callback runs, so the flag is checked
                // again.
                if (!_walkThroughActive) return;
                _tourSpotlight = new TourSpotlightAdorner(this, view);
                var layer = AdornerLayer.GetAdornerLayer(WindowRoot);
                layer?.Add(_tourSpotlight);
            }), DispatcherPriority.Loaded);
            return;
        }
        // Before the root has loaded there is no layout to adorn, so the spotlight is added from
        // the Loaded event, with the same active check.
        WindowRoot.Loaded += (_, _) =>
        {
            if (!_walkThroughActive) return;
            _tourSpotlight = new TourSpotlightAdorner(this, view);
            var layer = AdornerLayer.GetAdornerLayer(WindowRoot);
            layer?.Add(_tourSpotlight);
        };
    }

    /// <summary>Takes the spotlight off.</summary>
    private void DetachTourSpotlight()
    {
        if (_tourSpotlight is null)
        {
            return;
        }
        // The adorner is taken out of the layer, detached, and the field cleared, so the next
        // attach builds a fresh one.
        AdornerLayer.GetAdornerLayer(WindowRoot)?.Remove(_tourSpotlight);
        _tourSpotlight.Detach();
        _tourSpotlight = null;
    }

    /// <summary>The grid's workspace item.</summary>
    private WorkspaceItem? GridItem()
        => SidebarList.Items.OfType<WorkspaceItem>()
            .FirstOrDefault(wi => wi.Mode.Key == "grid");

    private void TourShowCard(string id, bool changed)
    {
        if (_dataset is null) return;
        // "datasheet" is a reserved id: it selects the grid item and shows the data grid instead
        // of an analysis card.
        if (id == "datasheet")
        {
            var grid = GridItem();
            if (grid is not null) SidebarList.SelectedItem = grid;
            Datasheet()?.ShowDataGrid();
            return;
        }
        var wi = SidebarList.Items.OfType<WorkspaceItem>()
            .FirstOrDefault(wi => wi.AnalysisId == id);
        // An id that is not in this sidebar is handed to GoToCard.
        if (wi is null)
        {
            GoToCard(id);
            return;
        }
        Datasheet()?.RefreshRowMarks();
        // Releasing with captured view state makes the next ShowItem rebuild from current data
        // while keeping the view.
        ReleaseForRebuild(wi);
        // Reselecting the selected item raises no SelectionChanged, so ShowItem is called directly
        // in that case.
        if (ReferenceEquals(SidebarList.SelectedItem, wi)) ShowItem(wi);
        else SidebarList.SelectedItem = wi;
        if (changed) NoteUnsavedStateMayHaveChanged();
        GenerateThumbnail(wi);
    }

    /// <summary>A real analysis, made on the table, for the walk-through to describe.</summary>
    private string TourAddDemoChart()
    {
        // Returns "" whenever no demo chart could be made.
        if (_dataset is not { } ds) return "";
        var mode = Analyses.ByName("Scatter");
        if (mode is null) return "";
        if (!GuidedTour.CanMakeDemoChart(ds.Handle)) return "";

        var id = "";
        var dirtyBefore = ds.HasUnsavedChanges;
        // configure runs inside AddAnalysis before the row is built. The id is kept only when
        // ConfigureDemoChart succeeds, so a card can be added while "" is still returned.
        // countsAsRun: false keeps the demo out of the licence's run count.
        AddAnalysis(mode, configure: cardId =>
        {
            if (GuidedTour.ConfigureDemoChart(ds.Handle, cardId)) id = cardId;
        }, countsAsRun: false);
        // A sample that was clean before the demo is declared clean again, so the demo card
        // doesn't mark the sample as edited.
        if (ds.IsSample && !dirtyBefore)
        {
            ds.DeclareClean();
        }
        return id;
    }

    /// <summary>Makes and shows the analysis Stratum itself chooses for the table, when it can.</summary>
    private bool AutoRunFirstAnalysis()
    {
        if (_dataset is not { } ds) return false;
        var pick = ds.BestFirstAnalysis();
        if (pick is null) return false;

        // The picked card is configured before it is shown and is not counted as a licence run. It
        // is noted as an onboarding event instead.
        AddAnalysis(pick.Mode, configure: id => pick.Configure(ds, id), countsAsRun: false);
        App.License?.NoteOnboarding(ExploreEvent.FirstAnalysisMade, pick.ModeRawValue);
        // The dataset is always declared clean afterwards, then the indicator is refreshed to
        // match.
        ds.DeclareClean();
        RefreshUnsavedIndicator();
        return true;
    }

    /// <summary>Sizes the window by the display and records the app's own frame.</summary>
    private void PlaceFromDisplay(bool railDocked = false)
    {
        WindowPlacement.SizeToDisplay(this, railDocked);
        // Captures the frame the app chose, after sizing, for comparison with later placement.
        _appPlacedFrame = WindowPlacement.Capture(this);
    }

    /// <summary>Resizes the window once when the rail docks, unless the user placed it.</summary>
    private void GrowForDockedRail()
    {
        // Runs at most once per window, and never after a saved frame was applied on open.
        if (_grewForDockedRail || _userPositionedWindow)
        {
            return;
        }
        _grewForDockedRail = true;
        PlaceFromDisplay(railDocked: true);
    }

    private void UpdateWalkThroughDockVisibility()
    {
        WalkThroughDockHost.Visibility = _walkThroughActive ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Presents the walk-through in the flavour for the current licence.</summary>
    public void StartWalkThrough() => PresentWalkThrough(WalkThroughView.FlavorFor(App.License));

    /// <summary>
    /// True only when a dataset is open and it isn't the sample.
    /// </summary>
    public bool HasUserDataset => _dataset is not null && !_dataset.IsSample;

    public bool HasDataset => _dataset is not null;

    public bool HoldsTheSample => _dataset?.IsSample == true;

    private void GetStarted_Click(object sender, RoutedEventArgs e) => StartWalkThrough();

    /// <summary>Closes the walk-through and removes its dock.</summary>
    private void CloseWalkThrough()
    {
        // The spotlight is detached first, then the flag is cleared and the view dropped from the
        // dock.
        DetachTourSpotlight();
        _walkThroughActive = false;
        WalkThroughDockHost.Visibility = Visibility.Collapsed;
        WalkThroughDockHost.Child = null;
    }

    /// <summary>
    /// A workflow needing a save counts even on the sample. Table changes count only on a
    /// non-sample dataset.
    /// </summary>
    internal bool HoldsUnsavedWork => _dataset is not null && _document is not null
                                       && (_document.WorkflowNeedsSaving
                                           || (_document.HasUnsavedChanges && !_dataset.IsSample));

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // A cell edit that can't be committed cancels the close, and the later prompts run only
        // after it is committed.
        if (!CommitPendingCellEdit())
        {
            e.Cancel = true;
            return;
        }

        // The workflow prompt comes before the table prompt, and cancelling it stops the close.
        if (_dataset is not null && _document is not null && !WorkflowSaving.AskToSave(this, _document, _dataset))
        {
            e.Cancel = true;
            return;
        }

        // The sample never triggers the save prompt.
        if (_dataset is not null && ((_document?.HasUnsavedChanges) ?? false) && !_dataset.IsSample)
        {
            var choice = SaveChangesDialog.Ask(this, _datasetName);
            switch (choice)
            {
                case SaveChangesResult.Cancel:
                    e.Cancel = true;
                    return;
                case SaveChangesResult.Save:
                    // Saving needs a Save unlock first and then a successful save. If either
                    // fails, the window stays open. Any result other than Cancel or Save falls
                    // through and closes without saving.
                    if (!Unlock(LicenseManager.UnlockReason.Save,
                                LicenseManager.UnlockOrigin.Window)
                        || !SaveForClose())
                    {
                        e.Cancel = true;
                        return;
                    }
                    break;
            }
        }

        // The frame is persisted only when the close goes ahead.
        PersistWindowFrame();
        base.OnClosing(e);
    }

    internal bool HasClosed { get; private set; }

    protected override void OnClosed(EventArgs e)
    {
        // Set before anything else, so HasClosed is already true while the rest of teardown runs.
        HasClosed = true;
        base.OnClosed(e);
        if (_dataset is { IsSample: true })
        {
            // Closing the sample while exploring clears the app-wide flag for it.
            if (App.License?.Gate.Kind == LicenseGate.GateKind.Exploring)
            {
                App.ExploreSampleOpened = false;
            }
        }
        ReleaseAllPanels();
        // Disposing the document covers its dataset; a dataset with no document is disposed on its
        // own.
        if (_document is not null)
        {
            _document.Dispose();
        }
        else
        {
            _dataset?.Dispose();
        }
        _document = null;
        _dataset = null;
        WelcomeWindow.NoteDatasetsChanged();
        WorkflowScripts.PublishOpenTables();
    }

    /// <summary>Saves to the .stratum file the dataset came from, or to a path the user picks.</summary>
    private bool SaveForClose()
    {
        var path = _filePath;
        // The path is checked again for .stratum before saving straight to it.
        if (path is not null && path.EndsWith(".stratum", StringComparison.OrdinalIgnoreCase))
        {
            return SaveTo(path);
        }

        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = DatasetIO.StratumFilter,
            Title = Loc.T("Save dataset"),
            FileName = ExportNamingNative.DocumentDefaultFileName(_datasetName),
        };
        // SaveTo runs only when the dialog is confirmed; cancelling returns false and keeps the
        // window open.
        return dlg.ShowDialog(this) == true && SaveTo(dlg.FileName);
    }

    /// <summary>Places a card on the current table.</summary>
    private void AddAnalysis(AnalysisMode mode)
        => AddAnalysis(mode, configure: null);

    /// <summary>Places a card whose fields the caller fills in before it is shown.</summary>
    private void AddAnalysis(AnalysisMode mode, Action<string>? configure)
        => AddAnalysis(mode, configure, countsAsRun: true);

    /// <summary>Places a card; only a counted run is noted with the licence.</summary>
    private void AddAnalysis(AnalysisMode mode, Action<string>? configure, bool countsAsRun)
    {
        if (_dataset is null)
        {
            MessageBox.Show(this, Loc.T("Open a dataset first."), Loc.T("No dataset"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        var id = _dataset.AddAnalysis(mode.Name);
        // The caller fills in the new analysis before CardItem builds the row from it, so the
        // first display shows the configured card.
        configure?.Invoke(id);
        var item = CardItem(mode, id);
        AddCardRow(item);
        // Selecting the row raises SelectionChanged, which shows the card through ShowItem.
        SidebarList.SelectedItem = item;
        NoteUnsavedStateMayHaveChanged();
        if (countsAsRun)
        {
            App.License?.NoteAnalysisRun(mode.Name);
        }
        GenerateThumbnail(item);
    }

    private void Sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Selection changes caused by reordering are ignored, so a resync doesn't rebuild or
        // reshow panels.
        if (_syncingSidebarOrder)
        {
            return;
        }
        if (SidebarList.SelectedItem is not WorkspaceItem item) return;
        var modeName = item.Mode.Name;
        ExportButton.ToolTip = ExportButtonHelp.For(modeName, Loc.T);
        // A placeholder shown in the montage stops here, without building detail content.
        if (item.IsPlaceholder && ShowInMontage(item)) return;
        // When a lock panel was shown, the banners and dock visibility stay as they were.
        if (!ShowItem(item)) return;
        UpdateImportSummaryBanner();
        UpdateWalkThroughDockVisibility();
    }

    /// <summary>Shows the item in the detail pane; returns false when a licence lock was shown instead.</summary>
    private bool ShowItem(WorkspaceItem item)
    {
        if (LockingLicence(item) is { } lockedLicense)
        {
            // A regression card is locked because of a generalized model, so its lock panel offers
            // switching to Linear. An ANCOVA card's lock panel offers removing covariates instead.
            // Both then call ShowItem again, which repeats the lock check.
            DetailHost.Content = UsesGeneralizedRegression(item)
                ? LockedFeaturePanel.BuildForGeneralizedRegression(
                    lockedLicense,
                    this,
                    () =>
                    {
                        _dataset?.SetRegressionModel(item.AnalysisId, "Linear");
                        ShowItem(item);
                    })
                : UsesAncova(item)
                    ? LockedFeaturePanel.BuildForAncova(
                        lockedLicense,
                        this,
                        () =>
                        {
                            _dataset?.RemoveCovariates(item.AnalysisId);
                            ShowItem(item);
                        })
                    : LockedFeaturePanel.Build(lockedLicense, item.Mode, this);
            UpdateInspectorButton();
            UpdateHintsButton();
            return false;
        }
        if (_dataset is not null)
        {
            BuildOnCardView(item, _dataset);
        }
        // Content is built only on first show or after a release. Any captured view state is
        // restored once and then cleared.
        if (item.Content is null)
        {
            item.Content = BuildContent(item);
            var saved = item.ViewState;
            if (saved is not null && item.Content is AnalysisPanel saver)
            {
                saver.RestoreViewState(saved);
            }
            item.ViewState = null;
        }
        else if (item.NeedsDataRefresh && item.Content is AnalysisPanel refresh)
        {
            refresh.RefreshFromData();
        }
        else if (item.NeedsDataRefresh && item.Content is DatasheetView sheet)
        {
            sheet.Refresh(rows: true);
        }
        // The refresh flag is cleared on every path, because new content is already current.
        item.NeedsDataRefresh = false;
        DetailHost.Content = item.Content;
        AfterCardShown(item);
        UpdateInspectorButton();
        UpdateHintsButton();
        UpdateSelectionStatusStrip();
        return true;
    }

    /// <summary>The licence that locks this mode, else null.</summary>
    private static LicenseManager? LockingLicence(AnalysisMode mode)
    {
        // Falls back to the shared manager. With no manager at all, nothing is locked.
        var auth = App.License ?? LicenseManager.Shared;
        return auth is not null && !auth.IsEnabled(mode) ? auth : null;
    }

    /// <summary>The licence that locks this card on the current dataset, else null.</summary>
    private LicenseManager? LockingLicence(WorkspaceItem item)
    {
        // Without a dataset, only the mode is checked. With one, the check also covers this card's
        // own settings.
        if (_dataset is null)
        {
            return LockingLicence(item.Mode);
        }
        var auth = App.License ?? LicenseManager.Shared;
        return auth is not null && !auth.IsEnabled(_dataset, item.AnalysisId, item.Mode)
            ? auth
            : null;
    }

    private bool UsesGeneralizedRegression(WorkspaceItem item)
        => _dataset is not null
           && _dataset.UsesGeneralizedRegression(item.AnalysisId);

    private bool UsesAncova(WorkspaceItem item)
        => _dataset is not null
           && _dataset.UsesAncova(item.AnalysisId);

    private static void ReleasePanel(WorkspaceItem wi)
    {
        // The refresh flag is cleared because the next show builds fresh content anyway.
        if (wi.Content is AnalysisPanel panel) panel.Release();
        wi.Content = null;
        wi.NeedsDataRefresh = false;
    }

    private static void ReleaseForRebuild(WorkspaceItem wi)
    {
        if (wi.Content is AnalysisPanel panel)
        {
            // The panel's view state is saved, so the ShowItem that follows restores it onto the
            // rebuilt panel.
            wi.ViewState = panel.CaptureViewState();
        }
        ReleasePanel(wi);
    }

    private void ReleaseAllPanels()
    {
        foreach (var item in SidebarList.Items)
        {
            if (item is WorkspaceItem wi) ReleasePanel(wi);
        }
        // Cards of other tables, which are not in the current sidebar, are released too.
        ReleaseOtherTableCards();
    }
}
