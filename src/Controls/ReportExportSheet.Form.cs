/*
 * Builds and drives the report export sheet's form and its file exports. The section constructor
 * projects each table through the dataset's stored presentation and any live one, so hidden
 * columns drop out and the rest follow the presented order. BuildForm clears and refills the form
 * whenever the format changes, and holds _loading true meanwhile so that selection handlers fired
 * by its own setup are ignored. Header and footer edits go through EditChrome, which marks the
 * chrome as edited before committing it. ExportPdf and ExportText ask for a path and write the
 * file. Either one calls Finished only after a successful write; on a failure or cancel it returns
 * early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

public sealed partial class ReportExportSheet
{
    /// <summary>A report of several titled tables, each shown under its title.</summary>
    public ReportExportSheet(
        Dataset ds, string analysisId, List<(string Title, ReportTable Table)> sections,
        Func<int, string> textExporter, string datasetName, string cardTitle, bool printMode = false,
        string? autoTitle = null, string? preserveSourceSubtitle = null,
        IReportPresentationSource? presentation = null)
        : this(ds, analysisId, sections.Count > 0 ? sections[0].Table : new ReportTable(), textExporter,
               datasetName, cardTitle, printMode, autoTitle, preserveSourceSubtitle, false, presentation)
    {
        // The chained constructor receives only the first raw table, or an empty table when there
        // are no sections. The projected list replaces that view for sectioned reports.
        _sections = sections.ConvertAll(s => (s.Title, ProjectPresentation(ds, analysisId, s.Table, presentation)));
    }

    /// <summary>A report with no analysis behind it, printed under <paramref name="title"/>.</summary>
    public ReportExportSheet(
        Dataset ds, string analysisId, ReportTable table, Func<int, string> textExporter,
        string datasetName, string cardTitle, string title)
        : this(ds, analysisId, table, textExporter, datasetName, cardTitle, false, autoTitle: title)
    {
    }

    /// <summary>The table as it is presented: its hidden columns dropped and the rest in the
    /// presented order.</summary>
    private static ReportTable ProjectPresentation(Dataset ds, string analysisId, ReportTable table,
                                                   IReportPresentationSource? live)
    {
        // An empty analysis id has no stored presentation, so Resolve gets null for both the
        // hidden columns and the order and relies on the live source alone.
        bool hasId = analysisId.Length > 0;
        var (hidden, order) = ReportPresentation.Resolve(hasId,
            hasId ? ds.GetReportHiddenColumns(analysisId) : null,
            hasId ? ds.GetReportColumnOrder(analysisId) : null, live);
        return ReportColumnKey.ForExport(table, hidden, order);
    }

    /// <summary>Fill the form for the current format: the format and table style, and for
    /// print and PDF the orientation, title and header/footer lines.</summary>
    private void BuildForm()
    {
        // The guard stays set until the end of the method, so SelectedIndex assignments below do
        // not save preferences or restyle the table.
        _loading = true;
        // The whole form is rebuilt, because which sections appear depends on the format.
        _form.Children.Clear();
        var format = Format;
        if (!_printMode)
        {
            var formats = new ComboBox { MinWidth = 160 };
            foreach (var token in DataExportFormats.ReportTokens)
                formats.Items.Add(new ComboBoxItem { Content = Loc.T(token), Tag = token });
            // A format missing from the token list gives IndexOf -1, which Math.Max turns into the
            // first entry.
            formats.SelectedIndex = Math.Max(0, Array.IndexOf(DataExportFormats.ReportTokens, format));
            formats.SelectionChanged += (_, _) =>
            {
                // Changing the format saves it and rebuilds the form. The new call takes the
                // format from Format, presumably the saved preference.
                if (_loading || formats.SelectedItem is not ComboBoxItem { Tag: string token }) return;
                _prefs.ReportExportFormat = token;
                _prefs.Save();
                BuildForm();
            };
            UIElement? locked = null;
            // The licence note is shown only under PDF and only when a locking licence is
            // returned.
            if (format == "PDF" && LockedFeaturePanel.LockingPdf() is { } license)
            {
                var note = StratumTheme.Explanation(LockedFeaturePanel.PdfLockedNote(license));
                note.Margin = new Thickness(2, 4, 2, 6);
                locked = note;
            }
            _form.Children.Add(Section("Format", LabeledRow("Format", formats), locked!));
        }
        if (TakesTableStyle(format))
        {
            var styles = new ComboBox { MinWidth = 160 };
            // The engine's own style choices are used when it offers any; otherwise Standard and
            // APA are offered by id.
            var choices = CardFilterApi.ReportPane(_ds.Handle, _analysisId)?.styleChoices;
            if (choices is { Count: > 0 })
                foreach (var c in choices) styles.Items.Add(new ComboBoxItem { Content = c.name, Tag = c.id });
            else
                foreach (var id in new[] { "Standard", "APA" })
                    styles.Items.Add(new ComboBoxItem { Content = Loc.T(id), Tag = id });
            // The item whose tag matches the style in force is selected. When none matches, the
            // first item is selected.
            var inForce = TableStyleInForce();
            foreach (ComboBoxItem item in styles.Items)
                if ((string)item.Tag == inForce) styles.SelectedItem = item;
            if (styles.SelectedIndex < 0) styles.SelectedIndex = 0;
            styles.SelectionChanged += (_, _) =>
            {
                if (!_loading && styles.SelectedItem is ComboBoxItem { Tag: string style }) SetTableStyle(style);
            };
            _form.Children.Add(Section("Table", LabeledRow("Style", styles)));
        }
        if (ShowsPageChrome)
        {
            var orientation = new ComboBox { MinWidth = 160 };
            foreach (var o in new[] { "Portrait", "Landscape" })
                orientation.Items.Add(new ComboBoxItem { Content = Loc.T(o), Tag = o });
            // Any stored orientation other than Landscape shows as Portrait.
            orientation.SelectedIndex = _prefs.ExportOrientation == "Landscape" ? 1 : 0;
            orientation.SelectionChanged += (_, _) =>
            {
                if (_loading || orientation.SelectedItem is not ComboBoxItem { Tag: string o }) return;
                _prefs.ExportOrientation = o;
                _prefs.Save();
            };
            // A title edit sets titleUserEdited directly rather than going through EditChrome, so
            // it does not mark the header and footer as edited.
            _form.Children.Add(Section("Page",
                LabeledRow("Orientation", orientation),
                TextRow("Title", _chrome.title, v => { _chrome.title = v; _chrome.titleUserEdited = true; CommitChrome(); })));
            _form.Children.Add(InfoSection("Header and footer",
                "Header and footer lines print on every page. %page, %totalpages, %date and %dataset are filled in as each page prints.",
                TextRow("Header left", _chrome.headerLeft, v => EditChrome(() => _chrome.headerLeft = v)),
                TextRow("Header center", _chrome.headerCenter, v => EditChrome(() => _chrome.headerCenter = v)),
                TextRow("Header right", _chrome.headerRight, v => EditChrome(() => _chrome.headerRight = v)),
                TextRow("Footer left", _chrome.footerLeft, v => EditChrome(() => _chrome.footerLeft = v)),
                TextRow("Footer center", _chrome.footerCenter, v => EditChrome(() => _chrome.footerCenter = v)),
                TextRow("Footer right", _chrome.footerRight, v => EditChrome(() => _chrome.footerRight = v))));
        }
        // The export button is re-enabled on every rebuild, so switching away from a locked PDF
        // format unlocks it again.
        if (_exportButton != null) _exportButton.IsEnabled = !PdfLocked;
        _loading = false;
    }

    /// <summary>Apply one header or footer edit and store the chrome as edited.</summary>
    private void EditChrome(Action edit)
    {
        // The edit is applied first, so CommitChrome sees the new value and the edited flag
        // together.
        edit();
        _chrome.chromeUserEdited = true;
        CommitChrome();
    }

    /// <summary>Ask where to save the report's pages as a PDF and write it.</summary>
    private void ExportPdf()
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Loc.T("Export"),
            Filter = Loc.T("PDF document") + " (*.pdf)|*.pdf",
            FileName = _baseName + ".pdf",
            DefaultExt = "pdf",
        };
        // A cancelled dialog returns without calling Finished, so the sheet stays open.
        if (dlg.ShowDialog(DialogOwner) != true) return;
        // Rendering happens inside the try, so a failure there is reported like a write failure.
        try { File.WriteAllBytes(dlg.FileName, RenderReportPdf()); }
        catch (Exception ex)
        {
            Warn(Loc.T("Could not export") + "\n\n" + ex.Message);
            return;
        }
        Finished();
    }

    /// <summary>Ask where to save the report in a text format, or as an Excel workbook, and
    /// write it.</summary>
    private void ExportText(string format)
    {
        // With no exporter there is nothing to write, so the user is warned before any dialog
        // opens.
        if (_textExporter == null)
        {
            Warn(Loc.T("Nothing to export."));
            return;
        }
        // The code selects the exporter's output format, and the extension names the file filter
        // and default.
        var (code, ext) = DataExportFormats.Report(format);
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Loc.T("Export"),
            Filter = $"{Loc.T(format)} (*.{ext})|*.{ext}",
            FileName = _baseName + "." + ext,
            DefaultExt = ext,
        };
        if (dlg.ShowDialog(DialogOwner) != true) return;
        // Excel goes through the workbook writer, which reports failure by returning an error
        // rather than throwing.
        if (format == "Excel")
        {
            var (ok, error) = Dataset.WriteReportWorkbook(_textExporter, _baseName, dlg.FileName);
            if (!ok) { Warn(error); return; }
            Finished();
            return;
        }
        // A null export is written as empty text rather than skipped.
        try { ExportEncoding.WriteText(dlg.FileName, _textExporter(code) ?? "", ext); }
        catch (Exception ex)
        {
            Warn(Loc.T("Could not export") + "\n\n" + ex.Message);
            return;
        }
        Finished();
    }
}
