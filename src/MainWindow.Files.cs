using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Export;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;

namespace StratumWin;

/// <summary>Saving the workbook, the exports that have no sheet of their own, running workflow
/// files and drawing their charts, and the window's frame.</summary>
public partial class MainWindow
{
    /// <summary>Saves the workbook to <paramref name="path"/>, which becomes its file; false (after
    /// saying why) when the write fails.</summary>
    private bool SaveTo(string path)
    {
        if (_document is null || _dataset is null) return false;
        try
        {
            _document.Save(path);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Loc.T("Could not save"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
        foreach (var table in _document.AllTables()) table.NoteSaved();
        _filePath = path;
        _datasetName = Path.GetFileNameWithoutExtension(path);
        RecentFiles.Add(path);
        if (App.License is { } license)
        {
            license.NoteOutputProduced(LicenseManager.UnlockReason.Save, Path.GetExtension(path),
                new LicenseManager.DataShape(_dataset.RowCount, _dataset.ColumnCount));
            // A trial's first save may bring its after-save banner.
            TrialBanners.NoteSaved(license, _trialBanner);
            UpdateExploreBanner();
        }
        RefreshUnsavedIndicator();
        WelcomeWindow.NoteDatasetsChanged();
        return true;
    }

    /// <summary>The datasheet's export: the chosen format of Export As, else the export sheet.</summary>
    private void ExportDatasheet()
    {
        if (_dataset is not null) DatasheetExport.Run(this, _dataset, _exportAsFormat);
    }

    /// <summary>One-way ANOVA's report sections, exported or printed.</summary>
    private void ExportAnovaReport(WorkspaceItem item, AnovaPanel panel, bool printMode) =>
        ExportSectionedReport(item, panel, panel.ExportText, printMode);

    /// <summary>Two-way ANOVA's report sections, exported or printed.</summary>
    private void ExportAnova2Report(WorkspaceItem item, Anova2Panel panel, bool printMode) =>
        ExportSectionedReport(item, panel, panel.ExportText, printMode);

    /// <summary>Runs a workflow file on this window's table (File ▸ Run Workflow, a favorite).</summary>
    private void RunWorkflowFile(string path)
    {
        // As File ▸ Run Workflow: when workflows are locked the pane shows the locked panel instead.
        if (LockedFeaturePanel.LockingWorkflows() != null) { ShowWorkflowPane(); return; }
        if (_dataset is not null) WorkflowRunFlow.RunFile(this, _dataset, path);
    }

    /// <summary>Runs a recorded workflow run again on the table it ran over, in the workflow pane.</summary>
    internal void RerunWorkflow(string tableKey, string workflowId)
    {
        if (_document is null) return;
        var (ok, error) = _document.PrepareRerun(tableKey, workflowId);
        if (!ok)
        {
            MessageBox.Show(this, error, Loc.T("Rerun"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (!string.Equals(tableKey, _dataset?.TableKey, StringComparison.OrdinalIgnoreCase)) ShowTable(tableKey);
        if (!ShowWorkflowPane()) return;
        _workflowPanel?.Poll();
        _workflowPanel?.Run();
    }

    /// <summary>The card a workflow chart names: its row when the sidebar holds it, else a new row
    /// for the engine's analysis; null when the table has no such analysis.</summary>
    private WorkspaceItem? WorkflowChartCard(string id)
    {
        if (CardById(id) is { } held) return held;
        var row = _dataset?.Analyses().FirstOrDefault(a => a.Id == id);
        if (row is null || RowItem(row) is not { } item) return null;
        AddCardRow(item);
        return item;
    }

    /// <summary>
    /// Draws a workflow run's charts: each card's thumbnail, and for a chart with a raster format
    /// (PNG, JPEG, TIFF) and a path, the card rendered on the preferred export canvas and scale and
    /// written there. Other formats are left to the card's own export.
    /// </summary>
    private void DrawWorkflowChartCards(List<(WorkflowRunResult.Chart Chart, WorkspaceItem Card)> items,
        Dictionary<WorkflowRunResult.Chart, List<WorkspaceItem>> documentCards, Preferences prefs)
    {
        if (_dataset is not { } ds) return;
        var (width, height) = prefs.ChartCanvasSize();
        float scale = Math.Max(1, prefs.ChartExportScale);
        foreach (var (chart, card) in items)
        {
            if (documentCards.TryGetValue(chart, out var members))
                foreach (var member in members.OfType<WorkspaceItem>()) GenerateThumbnail(member);
            if (card is null) continue;
            GenerateThumbnail(card);
            if (chart.Path.Length == 0 || !RasterEncoder.IsRaster(chart.Format)) continue;
            byte[]? png = Thumbnails.RenderPng(ds, card.Mode.Key, card.AnalysisId,
                (int)(width * scale), (int)(height * scale), paneEntitled: PaneEntitled);
            if (png is null) continue;
            using var image = SKImage.FromEncodedData(png);
            var bytes = RasterEncoder.Encode(image, chart.Format, scale);
            if (bytes is null) continue;
            try
            {
                File.WriteAllBytes(chart.Path, bytes);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                MessageBox.Show(this, ex.Message, Loc.T("Run Workflow"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }

    /// <summary>Keeps the window's frame with the workbook, once the user has placed the window.</summary>
    private void PersistWindowFrame()
    {
        if (_document is null || !_userPositionedWindow) return;
        var frame = WindowPlacement.Capture(this);
        _document.SetWindowFrame(frame.X, frame.Y, frame.Width, frame.Height);
    }

    /// <summary>The window moved or resized: a frame other than the one the app placed it at is the
    /// user's placement.</summary>
    private void NoteWindowGeometryChanged()
    {
        if (!IsLoaded) return;
        if (_appPlacedFrame is { } placed && placed == WindowPlacement.Capture(this)) return;
        _userPositionedWindow = true;
    }
}
