/*
 * A WPF dialog that gathers page chrome (a title and six header/footer lines) and a table style
 * for one report, then prints it or exports it. The constructor loads the analysis's stored chrome
 * JSON and swaps in the derived title when the user has not edited it. It then builds a button bar
 * and a scrolling form, which BuildForm fills. BuildReportPages assembles the pages from the table
 * or sections, the heading, the rows band, the text size, the orientation and the style; the PDF,
 * PNG, page-fragment and print paths all render from it. ResolveChrome supplies each page's header
 * and footer text, and CommitChrome writes edits back unless loading is in progress or there is no
 * analysis id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// Print or export a report or inferential result — orientation, title and extra
/// header/footer lines, plus the table style.
/// </summary>
public sealed partial class ReportExportSheet : Window
{
    private readonly Dataset _ds;
    private readonly string _analysisId; // "" → card filter/title path
    private readonly ReportTable _table;
    private readonly List<(string Title, ReportTable Table)>? _sections; // First Aid stacked
    private readonly Func<int, string> _textExporter;
    private readonly string _datasetName;
    private readonly string _cardTitle;
    private readonly string _autoTitle; // derived HTML header; applied unless user-edited
    private readonly string _subtitle;
    private readonly string _baseName;
    private readonly Preferences _prefs;
    /// <summary>
    /// Content panel that BuildForm fills; the constructor places it inside the ScrollViewer, so a
    /// long form scrolls while the button bar stays visible.
    /// </summary>
    private readonly StackPanel _form = new() { Margin = new Thickness(16) };
    private Button? _exportButton;
    private readonly bool _printMode;   // Print… (chrome only; no CSV/PDF file types)
    private readonly bool _subReport;   // First Aid sub-report
    public bool PrintMode => _printMode;

    private const float PortraitW = 1200f;
    private const float PortraitH = 1500f;

    /// <summary>Optional chart drawn above the table.</summary>
    public Func<double, double, List<DrawOp>>? LeadingChart { get; set; }

    /// <summary>
    /// An empty analysisId selects the card path: no stored chrome is loaded, the file name comes
    /// from the card title, and CommitChrome writes nothing.
    /// </summary>
    public ReportExportSheet(
        Dataset ds, string analysisId, ReportTable table, Func<int, string> textExporter,
        string datasetName, string cardTitle, bool printMode = false, string? autoTitle = null,
        string? preserveSourceSubtitle = null, bool invisibleModifierKeys = false,
        IReportPresentationSource? presentation = null)
    {
        // The table is projected once here, so every later page build uses the projected table
        // rather than the one passed in.
        _ds = ds; _analysisId = analysisId; _table = ProjectPresentation(ds, analysisId, table, presentation);
        _textExporter = textExporter; _datasetName = datasetName; _cardTitle = cardTitle;
        _autoTitle = autoTitle; _subtitle = preserveSourceSubtitle; _subReport = invisibleModifierKeys;
        _baseName = analysisId.Length > 0 ? ds.ExportFileName(analysisId)
            : ds.ExportFileNameWithSuffix(cardTitle);
        _printMode = printMode;
        // Preferences are loaded once per dialog; Format, orientation, font size and table-style
        // fallbacks all read this instance.
        _prefs = Preferences.Load();

        Title = printMode ? Loc.T("Print") : Loc.T("Export");
        Width = 500; SizeToContent = SizeToContent.Height; MinHeight = 200;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FontFamily = new FontFamily("Segoe UI");
        FontSize = 13 * StratumTheme.InterfaceScale;
        Background = Brushes.White;

        // With no analysis id, _chrome keeps its defaults (empty lines, a 2×2 gallery).
        if (analysisId.Length > 0)
        {
            try
            {
                // A null deserialization result and any exception both fall back to fresh
                // defaults, so a missing or malformed chrome record never blocks the dialog.
                _chrome = JsonSerializer.Deserialize<ChromeFields>(
                              ds.GetExportChromeJson(analysisId), JsonOpts)
                          ?? new ChromeFields();
            }
            catch { _chrome = new ChromeFields(); }
        }
        // Keeps the engine's own title aside. If the stored title is "Means" (unedited) and
        // _autoTitle is "Group comparison", the form shows "Group comparison", while CommitChrome
        // still writes "Means" back.
        _engineTitle = _chrome.title;
        if (!_chrome.titleUserEdited && !string.IsNullOrEmpty(_autoTitle))
            _chrome.title = _autoTitle; // unedited → the derived HTML header

        var root = new DockPanel();
        var bar = new StackPanel { Orientation = Orientation.Horizontal,
                                   HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                                   Margin = new Thickness(16) };
        bar.Children.Add(new Button { Content = Loc.T("Cancel"), MinWidth = 80, Margin = new Thickness(0, 0, 8, 0),
                                      Padding = new Thickness(0, 5, 0, 5), IsCancel = true });
        // Print closes the dialog only when PerformPrint returns true; a failed or abandoned print
        // leaves it open for another try.
        if (printMode)
        {
            var print = new Button { Content = Loc.T("Print…"), MinWidth = 90,
                                     Padding = new Thickness(0, 5, 0, 5), IsDefault = true };
            print.Click += (_, _) => { if (PerformPrint()) Close(); };
            bar.Children.Add(print);
        }
        else
        {
            var export = new Button { Content = Loc.T("Export…"), MinWidth = 90,
                                      Padding = new Thickness(0, 5, 0, 5), IsDefault = true };
            // Export does not close the window itself; Finished decides whether a dialog result is
            // set.
            export.Click += (_, _) => PerformExport();
            _exportButton = export;
            bar.Children.Add(export);
        }
        // Docked children are added bottom bar first, then the top title, with the ScrollViewer
        // last so it takes the remaining space between them.
        DockPanel.SetDock(bar, Dock.Bottom);
        root.Children.Add(bar);
        root.Children.Add(DockExt.Bottom(new Separator { Margin = new Thickness(0) }));

        var titleText = new TextBlock { Text = printMode ? Loc.Fill("Print %@", _baseName) : Loc.Fill("Export %@", _baseName),
                                        FontSize = 18 * StratumTheme.InterfaceScale, FontWeight = FontWeights.Bold,
                                        Margin = new Thickness(20, 16, 20, 12), TextTrimming = TextTrimming.CharacterEllipsis };
        DockPanel.SetDock(titleText, Dock.Top);
        root.Children.Add(titleText);
        root.Children.Add(DockExt.Top(new Separator { Margin = new Thickness(0) }));

        root.Children.Add(new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _form });
        Content = root;
        // Runs after Content is set, so the form is built into a panel that is already in the
        // visual tree.
        BuildForm();
    }

    /// <summary>Page chrome (title, header/footer lines) applies to Print and PDF.</summary>
    private bool ShowsPageChrome => _printMode || Format == "PDF";

    // Single-window mode (the dialog's Format selector is hidden next to the split
    // button, so the chosen format is supplied directly per call).
    private string? _directFormat;
    private Window? _directOwner;
    /// <summary>
    /// The per-call format from ExportAs overrides the saved preference only while that call runs.
    /// </summary>
    private string Format => _directFormat ?? _prefs.ReportExportFormat;
    /// <summary>
    /// Message boxes are parented to the caller's window during ExportAs, otherwise to this dialog.
    /// </summary>
    private Window DialogOwner => _directOwner ?? this;

    /// <summary>Run one export for a "Save As &lt;Word/PDF/Excel&gt;" choice, owned by the
    /// caller's window (single-window mode → shows the panel; otherwise the modal sheet).</summary>
    public void ExportAs(string format, Window owner)
    {
        // The finally block clears both overrides even if the export throws, so later use of the
        // sheet falls back to the preference and to itself as owner.
        _directFormat = format; _directOwner = owner;
        try { PerformExport(); } finally { _directFormat = null; _directOwner = null; }
    }

    private void Finished()
    {
        // Only the modal sheet gets a dialog result; during ExportAs the owner is the caller's
        // window, so none is set.
        if (_directOwner == null) DialogResult = true;
    }

    /// <summary>Table style only shapes the Excel table — hide it for CSV/TSV.</summary>
    internal static bool TakesTableStyle(string format) => format != "CSV" && format != "TSV";

    /// <summary>Chrome shared with the HTML exports (engine export_chrome_json, mirroring
    /// Mac ReportExport.ExportChrome): the title field and the six header/footer lines.</summary>
    private sealed class ChromeFields
    {
        /// <summary>
        /// Lower-case property names are written as-is into the chrome JSON; reads ignore case
        /// through JsonOpts.
        /// </summary>
        public string title { get; set; } = "";
        public bool titleUserEdited { get; set; }
        public string headerLeft { get; set; } = "";
        public string headerCenter { get; set; } = "";
        public string headerRight { get; set; } = "";
        public string footerLeft { get; set; } = "";
        public string footerCenter { get; set; } = "";
        public string footerRight { get; set; } = "";
        public bool chromeUserEdited { get; set; }
        /// <summary>
        /// Default to a 2×2 gallery when the stored JSON leaves the gallery size out.
        /// </summary>
        public int galleryRows { get; set; } = 2;
        public int galleryCols { get; set; } = 2;
        public bool isGalleryCapable { get; set; }
    }

    /// <summary>
    /// Working copy the form edits. CommitChrome snapshots it, substituting the engine title when
    /// the title is unedited.
    /// </summary>
    private ChromeFields _chrome = new();
    private string _engineTitle = "";
    /// <summary>
    /// Set while the form is being filled, so that programmatic text changes neither call onChange
    /// nor commit.
    /// </summary>
    private bool _loading;
    private void CommitChrome()
    {
        // Skipped during loading and on the card path, which has no analysis record to write to.
        if (_loading || _analysisId.Length == 0) return;
        var fields = new ChromeFields
        {
            title = _chrome.titleUserEdited ? _chrome.title : _engineTitle,
            titleUserEdited = _chrome.titleUserEdited,
            headerLeft = _chrome.headerLeft, headerCenter = _chrome.headerCenter, headerRight = _chrome.headerRight,
            footerLeft = _chrome.footerLeft, footerCenter = _chrome.footerCenter, footerRight = _chrome.footerRight,
            chromeUserEdited = _chrome.chromeUserEdited,
            galleryRows = _chrome.galleryRows, galleryCols = _chrome.galleryCols, isGalleryCapable = _chrome.isGalleryCapable,
        };
        // Write failures are swallowed, so an edit that cannot be stored leaves the form as it is
        // without an error.
        try { _ds.SetExportChrome(_analysisId, JsonSerializer.Serialize(fields, JsonOpts)); }
        catch { }
    }

    // Read off THIS analysis's filter pane — the inferential dialog's inline controls
    // operate on it, and a dataset-wide read would show/edit a different card's state.
    private string TableStyleInForce()
    {
        // A missing pane, or one with no styleInForce, falls back to the global report style
        // preference.
        var ps = CardFilterApi.ReportPane(_ds.Handle, _analysisId);
        return !string.IsNullOrEmpty(ps?.styleInForce) ? ps!.styleInForce : _prefs.ReportStyle;
    }

    private void SetTableStyle(string style)
    {
        // When this analysis's pane already carries its own style, the change stays local to it;
        // otherwise the global preference is saved and pushed to the engine, which affects every
        // report.
        if (!string.IsNullOrEmpty(CardFilterApi.ReportPane(_ds.Handle, _analysisId)?.style))
        {
            CardFilterApi.SetReportPane(_ds.Handle, _analysisId, "style", style);
            return;
        }
        _prefs.ReportStyle = style;
        _prefs.Save();
        _prefs.ApplyToEngine();
    }

    /// Page content for this export: the sections, heading, rows band, subtitle,
    /// orientation, text size, the leading chart above the table and the per-page chrome.
    private ReportPageBuilder.Pages BuildReportPages() =>
        ReportPageBuilder.Build(new()
        {
            Sections = _sections?.ConvertAll(s => (s.Title, s.Table))
                       ?? new() { ("", _table) },
            Sectioned = _sections != null,
            Heading = _ds.ReportHeading(_analysisId),
            RowsBand = w => { var b = CardFilterApi.RowsLineBand(_ds.Handle, _analysisId, w, CardFilterApi.ReportTextSize(_ds.Handle, _analysisId, _prefs.ReportFontSize), true); return (b.Ops, (float)b.Height); },
            Subtitle = _subtitle,
            Landscape = _prefs.ExportOrientation == "Landscape",
            ReportFontSize = (float)CardFilterApi.ReportTextSize(_ds.Handle, _analysisId, _prefs.ReportFontSize),
            LeadingChart = LeadingChart,
            ResolveChrome = ResolveChrome,
            Style = TableStyleInForce(),
        });

    /// <summary>
    /// Called once per page with a page index and the page count. Card exports get empty chrome
    /// apart from the title override below.
    /// </summary>
    private ResolvedChrome ResolveChrome(int page, int totalPages)
    {
        ResolvedChrome resolved;
        if (_analysisId.Length > 0)
        {
            try
            {
                resolved = JsonSerializer.Deserialize<ResolvedChrome>(
                               _ds.ResolvedChromeJson(_analysisId, page, totalPages), JsonOpts)
                           ?? new ResolvedChrome();
            }
            catch { resolved = new ResolvedChrome(); }
        }
        else resolved = new ResolvedChrome();
        // An unedited title takes the derived header.
        if (!_chrome.titleUserEdited && !string.IsNullOrEmpty(_autoTitle))
            resolved.title = _autoTitle;
        // The override repeats the constructor's rule, so an unedited title prints as the derived
        // header on every page even if the engine resolves something else.
        return resolved;
    }

    // Print mode never takes PDF.
    private bool PdfLocked => !_printMode && Format == "PDF"
                              && LockedFeaturePanel.LockingPdf() != null;

    /// <summary>Stop on a locked PDF — name the missing licence.</summary>
    private void PerformExport()
    {
        // The format is read once, so a direct override cleared mid-call cannot change the branch
        // taken.
        var format = Format;
        if (format == "PDF")
        {
            // A licence lock stops the export after a warning naming the missing licence; nothing
            // is written.
            if (LockedFeaturePanel.LockingPdf() is { } license)
            {
                Warn(LockedFeaturePanel.PdfLockedNote(license));
                return;
            }
            ExportPdf();
            return;
        }
        // Every format other than PDF goes through the text path, including CSV, TSV and Excel.
        ExportText(format);
    }

    /// <summary>Encoded vector PDF bytes — the same pages/fonts/chrome Export… PDF writes.</summary>
    public byte[] RenderReportPdf()
    {
        // Pages are rebuilt on each call, so current preferences, chrome and LeadingChart all take
        // effect.
        var pages = BuildReportPages();
        var pdfPages = PrintPageRenderer.Pages(pages.PageCount, pages.PageWidth, pages.PageHeight,
                                               p => pages.Chromes[p], p => pages.Draw(p));
        return PrintPageRenderer.EncodePdf(pdfPages);
    }

    /// <summary>PNG of the report at <paramref name="scale"/>×, pages stacked
    /// into one image.</summary>
    public byte[] RenderReportPng(float scale)
    {
        // Scale multiplies the page size, so 2 gives an image twice the page width, with pages
        // stacked top to bottom.
        var pages = BuildReportPages();
        var pdfPages = PrintPageRenderer.Pages(pages.PageCount, pages.PageWidth, pages.PageHeight,
                                               p => pages.Chromes[p], p => pages.Draw(p));
        return PrintPageRenderer.EncodeStackedPng(pdfPages, scale);
    }

    /// <summary>The same pages as vector PDF page fragments.</summary>
    public List<PrintPageRenderer.PdfPage> PdfPages()
    {
        // Same page build and chrome as RenderReportPdf, returned before encoding so a caller can
        // combine them with other pages.
        var pages = BuildReportPages();
        return PrintPageRenderer.Pages(pages.PageCount, pages.PageWidth, pages.PageHeight,
                                       p => pages.Chromes[p], p => pages.Draw(p));
    }

    /// <summary>Rasterize the paginated pages at 2× and print them. A page whose PNG fails
    /// to encode is skipped by number and reported; printing gives up only when no page
    /// encoded.</summary>
    private bool PerformPrint()
    {
        // Every page is rasterized before anything is sent, so encoding failures are known up
        // front.
        var pages = BuildReportPages();
        var printed = new List<System.Windows.Media.ImageSource>(pages.PageCount);
        var skipped = new List<int>();
        for (var p = 0; p < pages.PageCount; p++)
        {
            // Rendered at 2× the page size for print sharpness; a null result means that page
            // failed to encode.
            var png = PrintPageRenderer.EncodeBitmap(
                pages.Chromes[p], pages.PageWidth, pages.PageHeight, 2f, "PNG", pages.Draw(p));
            // Skipped pages are stored 1-based: with five pages and index 2 failing, four pages
            // print and skipped holds 3.
            if (png != null) printed.Add(BitmapFromPng(png));
            else skipped.Add(p + 1);
        }
        if (skipped.Count > 0)
        {
            Warn(GalleryPageWriter.WarningFor(new(printed.Count, skipped),
                                              pages.PageCount, Loc.T));
            // Partial failures still print the pages that encoded, after the warning.
            if (printed.Count == 0) return false; // notice shown; dialog stays up
        }
        try
        {
            // The print service's result decides whether the Print button closes the dialog.
            return PrintService.PrintPages($"Stratum — {_baseName}", printed);
        }
        catch (Exception ex)
        {
            // The exception text goes through Loc.T, so a known message appears translated.
            MessageBox.Show(this, Loc.T(ex.Message), Loc.T("Could not print"),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }
    }

    /// <summary>
    /// OnLoad makes EndInit read the whole stream, so disposing the MemoryStream when the method
    /// returns does not affect the image.
    /// </summary>
    private static ImageSource BitmapFromPng(byte[] png)
    {
        using var stream = new System.IO.MemoryStream(png);
        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        image.StreamSource = stream;
        image.EndInit();
        // Freezing makes the bitmap immutable and usable from other threads, such as by the print
        // service.
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Shared by chrome loading, chrome saving and resolved-chrome reads, so JSON property case
    /// never matters on input.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };
    private static readonly Brush Gray = new SolidColorBrush(Color.FromRgb(136, 136, 136));

    /// <summary>
    /// Uses the window Title (Print or Export) as the caption.
    /// </summary>
    private void Warn(string msg) => MessageBox.Show(DialogOwner, msg, Title, MessageBoxButton.OK, MessageBoxImage.Warning);

    /// <summary>Bucket title + bold (i): the button flows AFTER the text (Mac InfoButton),
    /// never at the row's far edge.</summary>
    private static UIElement InfoSection(string title, string infoKey, params UIElement[] rows)
    {
        // Relies on a non-empty title, so that Section's first child is the title TextBlock the
        // info button attaches to.
        var section = (StackPanel)Section(title, rows);
        InfoButton.Beside((TextBlock)section.Children[0], Loc.T(infoKey), Loc.T(title));
        return section;
    }

    private static UIElement Section(string title, params UIElement[] rows)
    {
        var panel = new StackPanel { Margin = new Thickness(14, 2, 14, 2) };
        var sep = new SolidColorBrush(Color.FromRgb(236, 236, 236));
        var first = true;
        foreach (var row in rows)
        {
            // Null rows are skipped, so callers can pass optional rows inline.
            if (row == null) continue;
            // The first kept row has no top border; each later row gets a 1-pixel divider above
            // it.
            panel.Children.Add(new Border { Child = row, BorderBrush = sep, BorderThickness = new Thickness(0, first ? 0 : 1, 0, 0) });
            first = false;
        }
        var card = new Border { Child = panel, CornerRadius = new CornerRadius(8), Background = new SolidColorBrush(Color.FromRgb(250, 250, 250)),
                                BorderBrush = new SolidColorBrush(Color.FromRgb(221, 221, 221)), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 0, 14) };
        var outer = new StackPanel();
        // An empty title leaves the card with no heading above it.
        if (!string.IsNullOrEmpty(title))
            outer.Children.Add(new TextBlock { Text = Loc.T(title), FontSize = 13 * StratumTheme.InterfaceScale, FontWeight = FontWeights.SemiBold,
                                               Margin = new Thickness(2, 8, 0, 6) });
        outer.Children.Add(card);
        return outer;
    }

    private static UIElement LabeledRow(string label, UIElement control, bool stretch = false)
    {
        var grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
        // Fixed 110-unit label column, so labels line up across every row of the form.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        if (!string.IsNullOrEmpty(label))
        {
            var l = new TextBlock { Text = Loc.T(label), FontSize = 13 * StratumTheme.InterfaceScale, VerticalAlignment = System.Windows.VerticalAlignment.Center };
            Grid.SetColumn(l, 0); grid.Children.Add(l);
        }
        // Only stretched controls fill the value column; the rest keep their natural width at the
        // left.
        if (control is FrameworkElement fe) { fe.HorizontalAlignment = stretch ? System.Windows.HorizontalAlignment.Stretch : System.Windows.HorizontalAlignment.Left; fe.VerticalAlignment = System.Windows.VerticalAlignment.Center; }
        Grid.SetColumn(control, string.IsNullOrEmpty(label) ? 0 : 1);
        // An unlabeled control spans both columns and takes the full row width.
        if (string.IsNullOrEmpty(label)) Grid.SetColumnSpan(control, 2);
        grid.Children.Add(control);
        return grid;
    }

    private UIElement TextRow(string label, string value, Action<string> onChange)
    {
        var tb = new TextBox { Text = value, FontSize = 13 * StratumTheme.InterfaceScale, VerticalAlignment = System.Windows.VerticalAlignment.Center };
        // Edits are forwarded only outside loading, so filling the box from stored chrome does not
        // count as a user edit.
        tb.TextChanged += (_, _) => { if (!_loading) onChange(tb.Text); };
        return LabeledRow(label, tb, stretch: true);
    }
}
