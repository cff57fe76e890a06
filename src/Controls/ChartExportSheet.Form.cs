/*
 * Builds the chart export and print sheet's form and carries out export and printing from it.
 * BuildForm rebuilds the whole panel from the saved preferences whenever a choice changes what the
 * form shows, and raises _loading so that selection events fired while combo boxes are filled do
 * not write back. Export and print share one page model: ChartPages turns the chart into a list of
 * page chromes and draw callbacks. PerformExport encodes those pages as a PDF, a single picture or
 * numbered pictures, and RenderPrintPages encodes them as bitmaps. Refusals such as a locked PDF,
 * a refused print figure or an overflowing montage table are checked before any save dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Export;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using SkiaSharp;

namespace StratumWin.Controls;

public sealed partial class ChartExportSheet
{
    /// <summary>The chart file formats Export writes.</summary>
    private static readonly string[] ChartFormats = { "PNG", "JPEG", "TIFF", "SVG", "PDF" };

    /// <summary>The print figure the saved width, unit and resolution make at the export's
    /// aspect, or null when none resolves.</summary>
    private ChartPrintFigure.Resolved? PrintFigure() => _prefs.ChartPrintFigureFor(ExportAspect());

    /// <summary>Print pages are landscape when the page is, or, for a bare picture, when the
    /// picture is wider than tall.</summary>
    private bool PageLandscape()
    {
        // Pages with chrome, montages and decision trees follow the saved orientation preference,
        // and any value other than "Landscape" counts as portrait.
        if (ShowsPageChrome || _chart is MontageImageSource or DecisionTreePageSource)
            return _prefs.ExportOrientation == "Landscape";
        // A bare picture takes its orientation from its layout canvas; the comparison is strict,
        // so a square canvas counts as portrait.
        var layout = ChartActions.Layout(_prefs, _ds, _analysisId, ExportAspect());
        return layout.CanvasWidth > layout.CanvasHeight;
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        // The montage refusal is checked before printing starts, so nothing is sent when a table
        // overflows its pane; the message shows and the sheet stays open.
        if (MontageTableRefusal() is { } refusal)
        {
            MessageBox.Show(this, refusal, Loc.T("Could not print"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        try
        {
            // The sheet closes with a true result only when Print reports success; a false return
            // leaves it open with no message.
            if (Print()) DialogResult = true;
        }
        catch (Exception ex)
        {
            // Any exception thrown while printing becomes a warning, so it never escapes the click
            // handler.
            MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not print"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    /// <summary>The print pages as images at twice the page size: each page with its chrome,
    /// or the bare picture when the print carries no page chrome.</summary>
    private IReadOnlyList<ImageSource> RenderPrintPages(Size area)
    {
        var images = new List<ImageSource>();
        // This is the same test PageLandscape uses: a bare picture (no chrome, not a montage or
        // tree) is rendered once at its layout size and scale 2, so the list holds at most one
        // image.
        if (!ShowsPageChrome && _chart is not (MontageImageSource or DecisionTreePageSource))
        {
            var layout = ChartActions.Layout(_prefs, _ds, _analysisId, ExportAspect());
            var png = ChartActions.RenderSingleArtifact(ChartActions.SingleArtifactSource(_chart),
                layout.CanvasWidth, layout.CanvasHeight, 2f, "PNG");
            // A null render adds nothing, so the caller can receive an empty list instead of an
            // error.
            if (png != null) images.Add(BitmapFromPng(png));
            return images;
        }
        bool landscape = PageLandscape();
        // Landscape swaps the portrait width and height, so both print paths and the export path
        // share one pair of page dimensions.
        float pw = landscape ? PortraitH : PortraitW, ph = landscape ? PortraitW : PortraitH;
        foreach (var page in ChartPages(pw, ph))
        {
            // Each page is encoded as a PNG at scale 2 with its own chrome and drawer; a page that
            // fails to encode is skipped, so image positions need not match page numbers.
            var png = PrintPageRenderer.EncodeBitmap(page.Chrome, pw, ph, 2f, "PNG", page.Draw);
            if (png != null) images.Add(BitmapFromPng(png));
        }
        return images;
    }

    /// <summary>The chart's pages: one per montage page, one per decision-tree band, one per
    /// gallery section or Rows × Columns cells of a gallery, else one page with the chart in its
    /// content.</summary>
    private List<PrintPageRenderer.PdfPage> ChartPages(float pw, float ph)
    {
        // Montage pages take their chrome from the montage itself rather than from PageChrome, and
        // each page draws one panel with no print filter.
        if (_chart is MontageImageSource montage)
            return PrintPageRenderer.Pages(montage.PageCount, pw, ph, p => montage.PageChromes[p],
                p => PrintPageRenderer.PanelDrawer(montage, p, 1, PrintFilterStyle.None));
        if (_chart is DecisionTreePageSource tree)
        {
            // The tree's page count depends on the content area, so that area is measured with
            // page 0's chrome for a one-page total before the real count exists.
            var content = PrintPageRenderer.ContentRect(PageChrome(0, 1), pw, ph);
            int n = tree.PageCount(content.Width, content.Height);
            // Once n is known, each page gets chrome resolved for its own index and the final
            // total, so page-number fields read correctly.
            return PrintPageRenderer.Pages(n, pw, ph, p => PageChrome(p, n),
                p => (canvas, rect) => tree.RenderPageInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height, p));
        }
        // A gallery is paged only when the chrome marks it gallery-capable; otherwise it falls
        // through to the single-page case, where DrawChart fills the content with it.
        if (_chart is GalleryChartView gallery && _chrome.isGalleryCapable)
        {
            // Rows and columns are floored at 1, so a zero or negative saved value cannot make a
            // page with no cells.
            int rows = Math.Max(1, _chrome.galleryRows), cols = Math.Max(1, _chrome.galleryCols);
            // Sections, when there are any, give one page each; otherwise the page count is what
            // GalleryGridLayout.Rows returns for CellCount cells at rows × cols per page.
            int n = gallery.SectionCount > 0 ? gallery.SectionCount : GalleryGridLayout.Rows(gallery.CellCount, rows * cols);
            return PrintPageRenderer.Pages(n, pw, ph, p => PageChrome(p, n), p => (canvas, rect) =>
            {
                // The section test is repeated inside the drawer, so the drawing follows the same
                // choice that set the page count.
                if (gallery.SectionCount > 0) gallery.RenderSectionPageInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height, p);
                else gallery.RenderCellPageInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height, p, rows, cols);
            });
        }
        // Any other chart becomes one page with the chrome for page 0 of 1 and DrawChart as its
        // drawer.
        return PrintPageRenderer.Pages(1, pw, ph, _ => PageChrome(0, 1), _ => DrawChart);
    }

    /// <summary>The chart in a page's content: a gallery fills it, any other chart keeps its
    /// export canvas's shape, fitted and centred across.</summary>
    private void DrawChart(SKCanvas canvas, SKRect rect)
    {
        // A gallery is laid out into the full rectangle and does not keep a fixed shape.
        if (_chart is GalleryChartView)
        {
            _chart.RenderInto(canvas, rect.Left, rect.Top, rect.Width, rect.Height);
            return;
        }
        var layout = ChartActions.Layout(_prefs, _ds, _analysisId, ExportAspect());
        // The smaller ratio is used so the whole canvas fits: a 600 × 400 canvas in an 800 × 300
        // rect gives fit = min(1.333, 0.75) = 0.75, so it draws at 450 × 300.
        float fit = Math.Min(rect.Width / layout.CanvasWidth, rect.Height / layout.CanvasHeight);
        // Save and Restore bracket the translate and scale so later drawing on the same canvas is
        // unaffected.
        canvas.Save();
        // Only the horizontal slack is centred and the chart stays top-aligned: in the example, x
        // = rect.Left + (800 − 450) / 2 = rect.Left + 175.
        canvas.Translate(rect.Left + (rect.Width - layout.CanvasWidth * fit) / 2f, rect.Top);
        canvas.Scale(fit);
        // The chart draws in its own layout coordinates, and the scale maps them onto the page.
        _chart.Draw(canvas, layout.CanvasWidth, layout.CanvasHeight);
        canvas.Restore();
    }

    /// <summary>The page chrome for page <paramref name="page"/> of <paramref name="total"/>,
    /// resolved by the engine; empty when the page carries none.</summary>
    private ResolvedChrome PageChrome(int page, int total)
    {
        // The method starts from an empty chrome, so callers always get a non-null object.
        var chrome = new ResolvedChrome();
        // Engine chrome is requested only when chrome is shown and there is an analysis id;
        // otherwise the page keeps the empty chrome.
        if (ShowsPageChrome && _analysisId.Length > 0)
        {
            try
            {
                // The engine gives JSON for this page and total; a null result or any exception
                // while resolving or parsing falls back to an empty chrome, so a bad resolve
                // prints a bare page instead of failing.
                chrome = JsonSerializer.Deserialize<ResolvedChrome>(
                    _ds.ResolvedChromeJson(_analysisId, page, total), JsonOpts) ?? new ResolvedChrome();
            }
            catch { chrome = new ResolvedChrome(); }
        }
        // The title is cleared after resolving, so hiding it also removes a title the engine
        // supplied.
        if (!ShowsPageTitle) chrome.title = "";
        return chrome;
    }

    /// <summary>Ask where to save the chart in the chosen format and write it: pages for PDF
    /// and page-chrome pictures, one picture per montage page, else the bare picture.</summary>
    private void PerformExport()
    {
        // Refusals are checked in a fixed order (PDF licence lock, print figure, montage table),
        // and each warns and stops before the save dialog opens.
        var fmt = Format;
        if (fmt == "PDF" && Licensing.LockedFeaturePanel.LockingPdf() is { } license)
        {
            Warn(Licensing.LockedFeaturePanel.PdfLockedNote(license));
            return;
        }
        if (PrintFigureRefused)
        {
            Warn(PrintFigureRefusalNote());
            return;
        }
        if (MontageTableRefusal() is { } refusal)
        {
            Warn(refusal);
            return;
        }
        var ext = FileExtension(fmt);
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Loc.T("Export"),
            Filter = $"{fmt} (*.{ext})|*.{ext}",
            FileName = _baseName + "." + ext,
            DefaultExt = ext,
        };
        // Cancelling the save dialog ends without writing anything or closing the sheet.
        if (dlg.ShowDialog(DialogOwner) != true) return;
        var layout = ChartActions.Layout(_prefs, _ds, _analysisId, ExportAspect());
        float scale = _prefs.ChartExportScale;
        // A print figure applies only while the figure controls are shown, and it can still be
        // null when nothing resolves.
        var figure = ShowsPrintFigure ? PrintFigure() : null;
        // When the format calls for montage tab pictures, they take precedence over both the page
        // output and the single-picture output.
        if (MontageTabPictures(fmt) is { } montage)
        {
            // A print figure's scale sets the pictures' pixels, and its dpi their tag.
            if (figure is { } f) scale = (float)f.Scale;
            // Finished runs only when the tab writer returns true.
            if (WriteMontageTabPictures(montage, dlg.FileName, ext, layout.CanvasWidth, layout.CanvasHeight, scale, fmt, figure))
                Finished();
            return;
        }
        byte[]? bytes;
        // PDF always goes through the page model; picture formats use it too whenever page chrome
        // is shown.
        if (fmt == "PDF" || ShowsPageChrome)
        {
            // This branch reads the saved orientation directly, while printing goes through
            // PageLandscape, which follows the canvas shape for a bare picture.
            bool landscape = _prefs.ExportOrientation == "Landscape";
            float pw = landscape ? PortraitH : PortraitW, ph = landscape ? PortraitW : PortraitH;
            var pages = ChartPages(pw, ph);
            // A picture format with more than one page writes numbered files and returns without
            // writing the chosen file name itself.
            if (fmt != "PDF" && pages.Count > 1)
            {
                if (WritePagePictures(pages, dlg.FileName, ext, pw, ph, scale, fmt)) Finished();
                return;
            }
            // PDF encodes every page, while a single picture encodes page 0 at the export scale;
            // the print figure is not used on this path.
            bytes = fmt == "PDF"
                ? PrintPageRenderer.EncodePdf(pages)
                : PrintPageRenderer.EncodeBitmap(pages[0].Chrome, pw, ph, scale, fmt, pages[0].Draw);
        }
        else
        {
            // The bare picture is the only non-montage path that receives the print figure.
            bytes = ChartActions.RenderSingleArtifact(ChartActions.SingleArtifactSource(_chart),
                layout.CanvasWidth, layout.CanvasHeight, scale, fmt, figure);
        }
        // Null and zero-length results both count as a failed render.
        if (bytes is not { Length: > 0 })
        {
            Warn(Loc.T("Could not export"));
            return;
        }
        // A write error is shown together with the system message, and the sheet stays open.
        try { File.WriteAllBytes(dlg.FileName, bytes); }
        catch (Exception ex)
        {
            Warn(Loc.T("Could not export") + "\n\n" + ex.Message);
            return;
        }
        Finished();
    }

    /// <summary>Write each page as its own picture, numbered after the chosen file name, as the
    /// montage's tabs are written.</summary>
    private bool WritePagePictures(List<PrintPageRenderer.PdfPage> pages, string file, string ext,
        float pw, float ph, float scale, string fmt)
    {
        int n = pages.Count;
        // Files are numbered after the chosen name's stem inside its folder, and a name with no
        // folder writes into ".".
        var result = GalleryPageWriter.Write(n, Path.GetDirectoryName(file) ?? ".", Path.GetFileNameWithoutExtension(file), ext,
            p => PrintPageRenderer.EncodeBitmap(pages[p].Chrome, pw, ph, scale, fmt, pages[p].Draw), File.WriteAllBytes);
        // A warning from the writer is shown, but the export can still count as finished.
        if (GalleryPageWriter.WarningFor(result, n, Loc.T) is { } warning) Warn(warning);
        // Whether the sheet finishes is decided from the page count and the number of failed pages
        // by Dataset.PagedExportCountsAsOutput.
        return Dataset.PagedExportCountsAsOutput(n, result.FailedPages.Count);
    }

    /// <summary>Why a montage's table no longer fits its pane on some page, or null.</summary>
    private string? MontageTableRefusal() =>
        _chart is MontageImageSource montage ? montage.EveryPageTableRefusal(ExportAspect()) : null;

    /// <summary>Close a modal sheet with a result; an unshown sheet has none to give.</summary>
    private void Finished()
    {
        // In WPF, setting DialogResult is valid only on a window opened with ShowDialog, so it is
        // set only when there is no direct owner.
        if (_directOwner == null) DialogResult = true;
    }

    /// <summary>Write a companion table (node list, held-out fit) in the chosen table format,
    /// named after the analysis's companion <paramref name="companion"/>. An empty table shows
    /// <paramref name="emptyMessage"/> instead, when there is one.</summary>
    private void WriteCompanion(Func<int, string> text, int companion, string? emptyMessage)
    {
        // Report maps the chosen table format to the code passed to text and to the file's
        // extension.
        var (code, ext) = DataExportFormats.Report(_nodeListFormat);
        bool excel = _nodeListFormat == "Excel";
        string body = "";
        // Excel text is not fetched here because the workbook writer calls text itself, so the
        // empty check and its message apply only to text formats.
        if (!excel)
        {
            // A null result or any exception from the text source reads as an empty table.
            try { body = text(code) ?? ""; } catch { body = ""; }
            // With no emptyMessage, an empty table is still offered for saving and is written as
            // an empty file.
            if (body.Length == 0 && emptyMessage != null)
            {
                Warn(emptyMessage);
                return;
            }
        }
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = Loc.T("Export"),
            Filter = $"{Loc.T(_nodeListFormat)} (*.{ext})|*.{ext}",
            FileName = _ds.ExportFileName(_analysisId, companion) + "." + ext,
            DefaultExt = ext,
        };
        if (dlg.ShowDialog(DialogOwner) != true) return;
        if (excel)
        {
            // The workbook is written under _baseName, and a failure shows the error that was
            // returned.
            var (ok, error) = Dataset.WriteReportWorkbook(text, _baseName, dlg.FileName);
            if (!ok) Warn(error);
            return;
        }
        // A text-format write error becomes a warning with the system message.
        try { ExportEncoding.WriteText(dlg.FileName, body, ext); }
        catch (Exception ex) { Warn(Loc.T("Could not export") + "\n\n" + ex.Message); }
    }

    /// <summary>A drop-down row of (shown text, value) choices; the choice calls
    /// <paramref name="onChange"/>.</summary>
    private UIElement ChoiceRow(string label, IEnumerable<(string Label, string Value)> choices, string selected,
                                Action<string> onChange)
    {
        var box = new ComboBox { MinWidth = 160, FontSize = 13 * Theme.StratumTheme.InterfaceScale };
        foreach (var (text, value) in choices)
        {
            var item = new ComboBoxItem { Content = text, Tag = value };
            box.Items.Add(item);
            // The matching item is selected before the handler is attached, so filling the box
            // never calls onChange; when no value matches, nothing is selected.
            if (value == selected) box.SelectedItem = item;
        }
        box.SelectionChanged += (_, _) =>
        {
            // _loading blocks callbacks while BuildForm fills the form, and items whose Tag is not
            // a string are ignored.
            if (!_loading && box.SelectedItem is ComboBoxItem { Tag: string value }) onChange(value);
        };
        return LabeledRow(label, box);
    }

    /// <summary>Fill the form for the current format: format and size, the print figure, the
    /// page chrome, the selection and the companion tables.</summary>
    private void BuildForm()
    {
        // _loading stays raised until the whole form is rebuilt, so initial selections neither
        // save preferences nor start a nested rebuild.
        _loading = true;
        _form.Children.Clear();
        // The note references are reset because each rebuild creates new controls;
        // RefreshPrintFigureNotes at the end updates whichever notes exist.
        _sizeNote = null;
        _refusalNote = null;
        var fmt = Format;

        if (!_printMode)
        {
            UIElement? locked = null;
            if (fmt == "PDF" && Licensing.LockedFeaturePanel.LockingPdf() is { } license)
                locked = NoteBlock(Licensing.LockedFeaturePanel.PdfLockedNote(license));
            // A format change saves and rebuilds, because the lock note, size, scale and page
            // sections all depend on the format.
            _form.Children.Add(Section("Format",
                ChoiceRow("Format", Array.ConvertAll(ChartFormats, f => (f, f)), fmt, f =>
                {
                    _prefs.ChartExportFormat = f;
                    _prefs.Save();
                    BuildForm();
                }),
                locked!, EmptySlotsNote()!));

            // Shape and scale are offered only for a bare picture, since page chrome sets the page
            // size.
            if (!ShowsPageChrome)
            {
                // The document shape comes first, followed by the engine's aspect choices with
                // their labels localized.
                var aspects = new List<(string, string)> { (Loc.T("Document (6.5 × 4.5 in)"), "document") };
                foreach (var (tag, label) in ChartActions.AspectChoices) aspects.Add((Loc.T(label), tag));
                _sizeNote = NoteTextBlock(AspectSizeNote());
                // Scale (1 to 4) is offered only for raster formats without a print figure,
                // because a figure sets its own pixel scale.
                UIElement? scaleRow = RasterEncoder.IsRaster(fmt) && !ShowsPrintFigure
                    ? Stepper("Scale", _prefs.ChartExportScale, 1, 4, v =>
                    {
                        _prefs.ChartExportScale = v;
                        _prefs.Save();
                        RefreshPrintFigureNotes();
                    })
                    : null;
                _form.Children.Add(Section("Size",
                    ChoiceRow("Shape", aspects, ExportAspect(), a =>
                    {
                        // The shape is held in _aspectChoice and is neither saved nor followed by
                        // a rebuild; only the notes refresh.
                        _aspectChoice = a;
                        RefreshPrintFigureNotes();
                    }),
                    scaleRow!, _sizeNote));
            }

            if (ShowsIntentSwitch)
            {
                var rows = new List<UIElement>
                {
                    ChoiceRow("Output", new[] { (Loc.T("Screen"), "screen"), (Loc.T("Print"), "print") }, _prefs.ChartOutputIntent, v =>
                    {
                        _prefs.ChartOutputIntent = v;
                        _prefs.Save();
                        BuildForm();
                    }),
                };
                if (ShowsPrintFigure)
                {
                    rows.Add(ChoiceRow("Width", new[]
                        {
                            (Loc.T("Single column"), ChartPrintFigure.WidthSingleColumn),
                            (Loc.T("Double column"), ChartPrintFigure.WidthDoubleColumn),
                            (Loc.T("Custom"), ChartPrintFigure.WidthCustom),
                        }, _prefs.ChartPrintWidthPreset(), preset =>
                        {
                            // A width preset rebuilds so the width field shows the preset's value.
                            _prefs.ApplyChartPrintWidthPreset(preset);
                            _prefs.Save();
                            BuildForm();
                        }));
                    // Typed widths and resolutions save without rebuilding, so editing the field
                    // is not interrupted.
                    rows.Add(MeasurementRow("", _prefs.ChartPrintWidth, _prefs.ChartPrintWidthUnit,
                        MeasurementFieldEdit.WidthFieldDigits, v => { _prefs.SetChartPrintWidth(v); _prefs.Save(); }));
                    rows.Add(ChoiceRow("Unit", new[] { (Loc.T("in"), ChartPrintFigure.UnitInch), (Loc.T("mm"), ChartPrintFigure.UnitMillimeter) },
                        _prefs.ChartPrintWidthUnit, unit =>
                        {
                            // A unit change rebuilds so the width field is shown in the new unit.
                            _prefs.SetChartPrintWidthUnit(unit);
                            _prefs.Save();
                            BuildForm();
                        }));
                    var presets = new List<(string, string)>();
                    foreach (var dpi in ChartPrintFigure.ResolutionPresets)
                    {
                        // Tokens use the invariant culture so the handler's double.Parse reads
                        // them back the same way in any locale.
                        var token = dpi.ToString(CultureInfo.InvariantCulture);
                        presets.Add((Loc.Fill("%@ dpi", Measurement(dpi)), token));
                    }
                    presets.Add((Loc.T("Custom"), "custom"));
                    rows.Add(ChoiceRow("Resolution", presets, ResolutionPresetToken(), token =>
                    {
                        // Picking Custom changes nothing by itself; the resolution is typed into
                        // the field below.
                        if (token == "custom") return;
                        _prefs.SetChartPrintResolution(double.Parse(token, CultureInfo.InvariantCulture));
                        _prefs.Save();
                        BuildForm();
                    }));
                    rows.Add(MeasurementRow("", _prefs.ChartPrintDpi, "dpi",
                        MeasurementFieldEdit.ResolutionFieldDigits, v => { _prefs.SetChartPrintResolution(v); _prefs.Save(); }));
                    // The refusal note is kept in a field so RefreshPrintFigureNotes can update it
                    // later.
                    _refusalNote = RefusalBlock();
                    rows.Add(_refusalNote);
                }
                _form.Children.Add(Section("Figure", rows.ToArray()));
            }
        }

        var page = new List<UIElement>();
        // In print mode the chrome checkbox commits and rebuilds, because the header and footer
        // rows depend on it.
        if (_printMode)
            page.Add(CheckRow("Print the page header and footer", _chrome.printCarriesPageChrome, v =>
            {
                _chrome.printCarriesPageChrome = v;
                CommitChrome();
                BuildForm();
            }));
        if (ShowsPageChrome)
        {
            if (ShowsPageTitle)
                page.Add(TextRow("Title", _chrome.title, v => { _chrome.title = v; _chrome.titleUserEdited = true; CommitChrome(); }));
            page.Add(TextRow("Header left", _chrome.headerLeft, v => EditChrome(() => _chrome.headerLeft = v)));
            page.Add(TextRow("Header center", _chrome.headerCenter, v => EditChrome(() => _chrome.headerCenter = v)));
            page.Add(TextRow("Header right", _chrome.headerRight, v => EditChrome(() => _chrome.headerRight = v)));
            page.Add(TextRow("Footer left", _chrome.footerLeft, v => EditChrome(() => _chrome.footerLeft = v)));
            page.Add(TextRow("Footer center", _chrome.footerCenter, v => EditChrome(() => _chrome.footerCenter = v)));
            page.Add(TextRow("Footer right", _chrome.footerRight, v => EditChrome(() => _chrome.footerRight = v)));
            if (_chrome.isGalleryCapable)
            {
                // Grid rows and columns commit without a rebuild.
                page.Add(Stepper("Rows", _chrome.galleryRows, 1, GalleryGridLayout.MaxColumns,
                    v => { _chrome.galleryRows = v; CommitChrome(); }));
                page.Add(Stepper("Columns", _chrome.galleryCols, GalleryGridLayout.MinColumns, GalleryGridLayout.MaxColumns,
                    v => { _chrome.galleryCols = v; CommitChrome(); }));
            }
        }
        // The Page section is added only when it has at least one row.
        if (page.Count > 0)
            _form.Children.Add(InfoSection("Page",
                "Header and footer lines print on every page. %page, %totalpages, %date and %dataset are filled in as each page prints.",
                page.ToArray()));

        if (ShowsSelectionToggle)
            _form.Children.Add(Section("Selection",
                CheckRow("Include the datasheet selection", _prefs.IncludeSelectionInChartExport, v =>
                {
                    _prefs.IncludeSelectionInChartExport = v;
                    _prefs.Save();
                    // The selection toggle also pushes preferences to the engine right away.
                    _prefs.ApplyToEngine();
                })));

        // Companion tables are offered only when exporting, never when printing.
        if (!_printMode && (_chart is DecisionTreePageSource || IsEnsemble))
        {
            var rows = new List<UIElement>
            {
                ChoiceRow("Table format", Array.ConvertAll(TableExportChoices, c => (Loc.T(c.label), c.value)), _nodeListFormat,
                    f => _nodeListFormat = f),
            };
            if (_chart is DecisionTreePageSource) rows.Add(NodeListButtonRow());
            if (IsEnsemble) rows.Add(CompanionButtonRow("Export Held-Out Fit…", true, ExportHeldOutFit));
            _form.Children.Add(Section("Tables", rows.ToArray()));
        }

        _loading = false;
        // Notes are refreshed once, after _loading drops, against the controls just built.
        RefreshPrintFigureNotes();
    }

    /// <summary>Apply one header or footer edit and store the chrome as edited.</summary>
    private void EditChrome(Action edit)
    {
        // The edit runs before the flag is set and the chrome is committed, so the commit carries
        // both.
        edit();
        _chrome.chromeUserEdited = true;
        CommitChrome();
    }
}
