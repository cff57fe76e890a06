using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using StratumWin.Charts;
using StratumWin.Export;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Panels;
using StratumWin.Theme;
namespace StratumWin.Controls;

/// <summary>
/// The export sheet for a chart, a decision tree, and a montage. It also prints: in print mode
/// the same sheet offers Print instead of Export.
/// </summary>
public sealed partial class ChartExportSheet : Window
{
    private readonly Dataset _ds;
    private readonly string _analysisId;
    private readonly IChartImageSource _chart;
    private readonly string _baseName;
    private readonly Preferences _prefs;

    /// <summary>
    /// This analysis's page chrome, read on open and written as it is edited.
    /// </summary>
    private ExportChromeState _chrome = new();
    private static readonly JsonSerializerOptions JsonOpts = new() { PropertyNameCaseInsensitive = true };

    /// <summary>The page heading, header, footer and gallery counts stored for one analysis.</summary>
    private sealed class ExportChromeState
    {
        public string title { get; set; } = "";
        public string headerLeft { get; set; } = "";
        public string headerCenter { get; set; } = "";
        public string headerRight { get; set; } = "";
        public string footerLeft { get; set; } = "";
        public string footerCenter { get; set; } = "";
        public string footerRight { get; set; } = "";
        public int galleryRows { get; set; } = 2;
        public int galleryCols { get; set; } = 2;
        /// <summary>Whether the user has edited the heading.</summary>
        public bool titleUserEdited { get; set; }
        /// <summary>Whether the user has edited any header or footer field.</summary>
        public bool chromeUserEdited { get; set; }
        /// <summary>Whether the chart is a gallery chart.</summary>
        public bool isGalleryCapable { get; set; }
        /// <summary>Whether printing carries the page header and footer.</summary>
        public bool printCarriesPageChrome { get; set; }
    }
    private bool _loading;
    private string? _aspectChoice;
    private TextBlock? _sizeNote;
    private TextBlock? _refusalNote;
    private Button? _exportButton;
    private string _nodeListFormat = "CSV";
    /// <summary>The body — every section. Rebuilt whenever the document format changes.</summary>
    private readonly StackPanel _form = new() { Margin = new Thickness(16) };
    private const float PortraitW = 1200f;
    private const float PortraitH = 1500f;
    private readonly bool _printMode;
    private string? _directFormat;
    private Window? _directOwner;

    public ChartExportSheet(Dataset ds, string analysisId, IChartImageSource chart, string baseName, bool printMode = false)
    {
        _ds = ds;
        _analysisId = analysisId;
        _chart = chart;
        _baseName = baseName;
        _printMode = printMode;
        _prefs = Preferences.Load();

        Title = printMode ? Loc.T("Print") : Loc.T("Export");
        Width = 460;
        SizeToContent = SizeToContent.Height;
        MinHeight = 240;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        FontFamily = new FontFamily("Segoe UI");
        FontSize = 13 * StratumTheme.InterfaceScale;
        Background = Brushes.White;

        // The page chrome this analysis last had.
        if (analysisId.Length > 0)
        {
            // A missing, empty or malformed stored record falls back to defaults instead of
            // failing the dialog, so a damaged record only costs this analysis its saved chrome.
            try { _chrome = System.Text.Json.JsonSerializer.Deserialize<ExportChromeState>(ds.GetExportChromeJson(analysisId), JsonOpts) ?? new(); }
            catch { _chrome = new(); }
        }

        var root = new DockPanel();
        var buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(16)
        };
        var cancel = new Button
        {
            Content = Loc.T("Cancel"),
            MinWidth = 80,
            Margin = new Thickness(0, 0, 8, 0),
            Padding = new Thickness(0, 5, 0, 5),
            IsCancel = true
        };
        buttons.Children.Add(cancel);
        if (printMode)
        {
            var print = new Button { Content = Loc.T("Print…"), MinWidth = 90, Padding = new Thickness(0, 5, 0, 5), IsDefault = true };
            print.Click += PrintButton_Click;
            buttons.Children.Add(print);
        }
        else
        {
            var export = new Button { Content = Loc.T("Export…"), MinWidth = 90, Padding = new Thickness(0, 5, 0, 5), IsDefault = true };
            export.Click += (_, _) => PerformExport();
            buttons.Children.Add(export);
            _exportButton = export;
        }
        DockPanel.SetDock(buttons, Dock.Bottom);

        root.Children.Add(buttons);
        root.Children.Add(new Separator { Margin = new Thickness(0) }.Bottom());

        // A heading, because the dialog no longer names what it exports.
        var heading = new TextBlock
        {
            Text = printMode ? Loc.Fill("Print %@", _baseName) : Loc.Fill("Export %@", _baseName),
            FontSize = 18 * StratumTheme.InterfaceScale, FontWeight = FontWeights.Bold,
            Margin = new Thickness(20, 16, 20, 12),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        DockPanel.SetDock(heading, Dock.Top);
        root.Children.Add(heading);
        root.Children.Add(new Separator { Margin = new Thickness(0) }.Top());

        var scroll = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = _form
        };
        root.Children.Add(scroll);

        Content = root;
        BuildForm();
    }

    /// <summary>Whether the page heading / header / footer rows and the gallery counts show. When printing,
    /// this follows the stored print flag; when exporting, gallery charts and PDF show them.</summary>
    private bool ShowsPageChrome => _printMode ? _chrome.printCarriesPageChrome : _chrome.isGalleryCapable || Format == "PDF";

    /// <summary>The format being exported: one forced by <see cref="ExportAs"/>, else the saved choice.</summary>
    private string Format => _directFormat ?? _prefs.ChartExportFormat;

    /// <summary>The window that owns message boxes raised during export.</summary>
    private Window DialogOwner => _directOwner ?? this;

    /// <summary>Export straight to the given format, without showing the sheet.</summary>
    public void ExportAs(string format, Window owner)
    {
        _directFormat = format;
        _directOwner = owner;
        // The forced format and owner apply only for this one export. The finally clears them even
        // when PerformExport throws, so the sheet afterwards reads the saved format again and owns
        // its own message boxes.
        try { PerformExport(); }
        finally
        {
            _directFormat = null;
            _directOwner = null;
        }
    }

    /// <summary>The heading shows for gallery charts, and when exporting anything but a decision tree.</summary>
    private bool ShowsPageTitle => _chart is GalleryChartView || (!_printMode && _chart is not DecisionTreePageSource);

    /// <summary>Persist this analysis's chrome as the user edits. Skipped while loading and when there is no analysis.</summary>
    private void CommitChrome()
    {
        // Guarding on _loading stops the TextChanged and Checked events raised while the form
        // fills from its own values from writing those values straight back. With no analysis id
        // there is nowhere to store the chrome.
        if (_loading || _analysisId.Length == 0) return;
        try { _ds.SetExportChrome(_analysisId, System.Text.Json.JsonSerializer.Serialize(_chrome, JsonOpts)); }
        catch { /* chrome is ancillary — a failed save never blocks the print or the export */ }
    }

    /// <summary>
    /// A note saying how many empty montage slots the export leaves out, or null when there are none.
    /// </summary>
    private UIElement? EmptySlotsNote()
    {
        if (_chart is not MontageImageSource montage || montage.EmptySlotCount <= 0) return null;
        var note = StratumTheme.Explanation(LocalizedCount.Render(montage.EmptySlotCount, "1 empty slot is left out.", "%@ empty slots are left out.", Loc.T));
        note.Margin = new Thickness(0, 4, 0, 2);
        return note;
    }

    /// <summary>
    /// Print the chart, one rendered image per page.
    /// </summary>
    public bool Print()
    {
        return PrintService.PrintPages("Stratum — " + _baseName, PageLandscape(), RenderPrintPages);
    }

    /// <summary>
    /// Draw each montage page and write it as its own picture, numbered after the chosen file name.
    /// </summary>
    private bool WriteMontageTabPictures(MontageImageSource montage, string file, string ext,
        float cw, float ch, float scale, string fmt, ChartPrintFigure.Resolved? figure)
    {
        // Pages are written beside the chosen file and numbered after its name without extension.
        // A bare file name has no directory, so "." stands in for the current one.
        var dir = Path.GetDirectoryName(file) ?? ".";
        int n = montage.PageCount;
        var result = GalleryPageWriter.Write(n, dir, Path.GetFileNameWithoutExtension(file), ext,
            page =>
                PrintPageRenderer.EncodeBitmap(montage.PageChromes[page],
                    cw, ch, scale, fmt,
                    PrintPageRenderer.PanelDrawer(montage, page, renderScale: figure?.SuperSampling ?? 1, colors: PrintFilterStyle.None), figure?.TaggedDpi),
            File.WriteAllBytes);
        var warning = GalleryPageWriter.WarningFor(result, n, Loc.T);
        if (warning != null) Warn(warning);
        // Whether the export counts as produced output depends on the page total weighed against
        // the pages that failed. Per-page failures surface as one warning instead of stopping the
        // remaining pages.
        return Dataset.PagedExportCountsAsOutput(n, result.FailedPages.Count);
    }

    private static string FileExtension(string format) => ChartFileFormats.FileExtension(format);

    private void Warn(string msg) =>
        MessageBox.Show(DialogOwner, msg, Loc.T("Export"), MessageBoxButton.OK, MessageBoxImage.Warning);

    /// <summary>The montage to write as per-page pictures, when that is what this tab means (see <see cref="ShowsPageChrome"/>).</summary>
    private MontageImageSource? MontageTabPictures(string fmt) =>
        !ShowsPageChrome && fmt != "PDF" && _chart is MontageImageSource { PageCount: > 1 } montage ? montage : null;

    private static ImageSource BitmapFromPng(byte[] png)
    {
        using var ms = new MemoryStream(png);
        var bi = new BitmapImage();
        bi.BeginInit();
        // OnLoad reads the whole stream during EndInit, so disposing the MemoryStream at the end
        // of this method leaves the image intact. Freeze makes it usable from other threads.
        bi.CacheOption = BitmapCacheOption.OnLoad;
        bi.StreamSource = ms;
        bi.EndInit();
        bi.Freeze();
        return bi;
    }

    /// <summary>
    /// The screen/print intent applies only to raster exports that carry no page chrome.
    /// </summary>
    private bool ShowsIntentSwitch => !_printMode && !ShowsPageChrome && RasterEncoder.IsRaster(Format);
    private bool ShowsPrintFigure => ShowsIntentSwitch && _prefs.ChartOutputIntent == "print";
    /// <summary>Whether Export would refuse this figure: it cannot be resolved, or it is past the ceiling.</summary>
    private bool PrintFigureRefused => ShowsPrintFigure && PrintFigure() is not { FitsCeiling: true };

    /// <summary>The preset matching the saved dpi, or "custom".</summary>
    private string ResolutionPresetToken()
    {
        foreach (var dpi in ChartPrintFigure.ResolutionPresets)
            if (Math.Abs(dpi - _prefs.ChartPrintDpi) < 1e-9) return dpi.ToString(CultureInfo.InvariantCulture);
        // Any saved dpi that matches no preset selects the custom entry, so the field still shows
        // the value.
        return "custom";
    }

    private static readonly Brush Gray = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));

    /// <summary>One measurement row: a right-aligned text field plus the unit beside it.
    /// Nothing here resets while the author is mid-type — the field's value while it is empty
    /// (or non-numeric) simply is not a value yet.</summary>
    private UIElement MeasurementRow(string label, double value, string unit, int fractionDigits, Action<double> onChange)
    {
        var tb = new TextBox
        {
            Text = MeasurementFieldEdit.FieldText(value, fractionDigits),
            Width = 80,
            FontSize = 13 * StratumTheme.InterfaceScale,
            TextAlignment = TextAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        };
        tb.TextChanged += (_, _) =>
        {
            if (_loading) return;
            // Empty or non-numeric text yields no value, so the preference keeps its last good
            // value and nothing resets while the user is still typing.
            if (MeasurementFieldEdit.Read(tb.Text) is not { } v) return;
            onChange(v);
            RefreshPrintFigureNotes();
        };
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(tb);
        row.Children.Add(new TextBlock
        {
            Text = Loc.T(unit),
            Foreground = Gray,
            FontSize = 13 * StratumTheme.InterfaceScale,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 0, 0)
        });
        return LabeledRow(label, row);
    }

    /// <summary>Re-estimate the size note and the refusal, and raise or lower Export's enablement,
    /// after a dimension edit.</summary>
    private void RefreshPrintFigureNotes()
    {
        // Only the text and visibility of notes that already exist are updated here, so a single
        // keystroke does not rebuild the form.
        if (_sizeNote != null) _sizeNote.Text = AspectSizeNote();
        if (_refusalNote != null)
        {
            var refused = PrintFigureRefused;
            _refusalNote.Text = refused ? PrintFigureRefusalNote() : "";
            _refusalNote.Visibility = refused ? Visibility.Visible : Visibility.Collapsed;
        }
        if (_exportButton != null)
            _exportButton.IsEnabled = !PrintFigureRefused && !PdfLocked;
    }

    /// <summary>Whether PDF is chosen for export while the PDF feature is locked.</summary>
    private bool PdfLocked => !_printMode && Format == "PDF" && Licensing.LockedFeaturePanel.LockingPdf() != null;

    private static string Measurement(double value) => MeasurementFieldEdit.Text(value);

    /// <summary>Why the figure is refused: it cannot be resolved, or its pixel size is too large.</summary>
    private string PrintFigureRefusalNote()
    {
        if (PrintFigure() is not { } figure) return Loc.T("That width and resolution do not make a figure Stratum can render. Reduce the width or the resolution.");
        return Loc.Fill("That figure is %@ × %@ px, which is too large to render. Reduce the width or the resolution.",
            figure.PixelsWide.ToString(CultureInfo.InvariantCulture),
            figure.PixelsHigh.ToString(CultureInfo.InvariantCulture));
    }

    private string AspectSizeNote()
    {
        // Truncating toward zero makes the note report whole pixels or points, so 1200.7 shows as
        // 1200.
        static string D(double v) => ((int)v).ToString(CultureInfo.InvariantCulture);
        var layout = ChartActions.Layout(_prefs, _ds, _analysisId, ExportAspect());
        float w = layout.CanvasWidth, h = layout.CanvasHeight;
        int scale = _prefs.ChartExportScale;
        if (!RasterEncoder.IsRaster(Format))
            return Loc.Fill("Exports at %@ × %@ pt, as vector paths that scale to any size.", D(w), D(h));
        if (PrintFigure() is { } figure)
            return Loc.Fill("Exports at %@ × %@ px — %@ %@ at %@ dpi.",
                figure.PixelsWide.ToString(CultureInfo.InvariantCulture),
                figure.PixelsHigh.ToString(CultureInfo.InvariantCulture),
                Measurement(_prefs.ChartPrintWidth), Loc.T(_prefs.ChartPrintWidthUnit),
                Measurement(_prefs.ChartPrintDpi));
        // Raster without a print figure reports the canvas multiplied by the export scale. A 1200
        // × 1500 canvas at scale 2 shows as 2400 × 3000 px.
        return Loc.Fill("Exports at %@ × %@ px (%@ × %@ @ %@×).", D(w * scale), D(h * scale), D(w), D(h), D(scale));
    }
    private string ExportAspect() => _aspectChoice ?? _prefs.ChartExportAspect;

    /// <summary>A compact button that exports the decision tree's node list.</summary>
    private UIElement NodeListButtonRow() =>
        CompanionButtonRow("Export Node List…", true, ExportNodeList);

    private static UIElement CompanionButtonRow(string label, bool enabled, Action action)
    {
        var b = new Button
        {
            Content = Loc.T(label),
            Padding = new Thickness(12, 4, 12, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            IsEnabled = enabled
        };
        b.Click += (_, _) => action();
        return new StackPanel { Margin = new Thickness(0, 6, 0, 6), Children = { b } };
    }

    /// <summary>Whether this analysis is a Random Forest or Boosted Trees model.</summary>
    private bool IsEnsemble
    {
        get
        {
            // An analysis id that matches nothing leaves mode null, which counts as not an
            // ensemble.
            var mode = _ds.Analyses().Find(a => a.Id == _analysisId)?.Mode;
            return mode == "Random Forest" || mode == "Boosted Trees";
        }
    }

    private void ExportHeldOutFit()
    {
        WriteCompanion(code => _ds.ExportAnalysisText(_analysisId, code), 3, null);
    }

    private void ExportNodeList()
    {
        // A null tree text becomes empty, so WriteCompanion can show the "no tree yet" message in
        // place of writing an empty file.
        WriteCompanion(code => _ds.DecisionTreeExportText(_analysisId, code) ?? "", 1,
            Loc.T("There's no tree to export yet."));
    }

    /// <summary>The selection check box shows only when there is a datasheet selection to scope.</summary>
    private bool ShowsSelectionToggle => _ds.DatasheetRowSelectionCount > 0;
    private UIElement CheckRow(string label, bool value, Action<bool> onChange)
    {
        var cb = new CheckBox
        {
            Content = Loc.T(label),
            IsChecked = value,
            FontSize = 13 * StratumTheme.InterfaceScale,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 5, 0, 5)
        };
        // Both handlers ignore the state changes that happen while the form is being populated,
        // the same way the text rows do.
        cb.Checked += (_, _) => { if (!_loading) onChange(true); };
        cb.Unchecked += (_, _) => { if (!_loading) onChange(false); };
        return cb;
    }

    private static UIElement NoteBlock(string text) => NoteTextBlock(text);

    private static TextBlock NoteTextBlock(string text)
    {
        var t = StratumTheme.Explanation(text);
        t.Margin = new Thickness(2, 4, 2, 6);
        return t;
    }

    /// <summary>The refusal note, shown only while the figure is refused.</summary>
    private TextBlock RefusalBlock()
    {
        var refused = PrintFigureRefused;
        var t = NoteTextBlock(refused ? PrintFigureRefusalNote() : "");
        t.Visibility = refused ? Visibility.Visible : Visibility.Collapsed;
        return t;
    }

    /// <summary>A titled group whose title carries a help popup — the one kind of explained
    /// section here that needs a control of its own around the heading.</summary>
    private static UIElement InfoSection(string title, string infoKey, params UIElement[] rows)
    {
        var section = (StackPanel)Section(title, rows);
        // This relies on Section putting the title TextBlock first in the outer panel, so a call
        // with an empty title would break the cast.
        InfoButton.Beside((TextBlock)((StackPanel)section).Children[0], Loc.T(infoKey), Loc.T(title));
        return section;
    }

    /// <summary>A titled group: a semibold title over a rounded card of rows divided by hairlines.</summary>
    private static UIElement Section(string title, params UIElement[] rows)
    {
        var stack = new StackPanel { Margin = new Thickness(14, 2, 14, 2) };
        var divider = new SolidColorBrush(Color.FromRgb(0xEC, 0xEC, 0xEC));
        bool first = true;
        foreach (var row in rows)
        {
            // Callers pass optional rows such as EmptySlotsNote, which may be null. Skipping them
            // also keeps the first hairline off the top of the first row that is actually shown.
            if (row is null) continue;
            stack.Children.Add(new Border
            {
                Child = row,
                BorderBrush = divider,
                BorderThickness = new Thickness(0, first ? 0 : 1, 0, 0)
            });
            first = false;
        }
        var card = new Border
        {
            CornerRadius = new CornerRadius(8),
            Background = new SolidColorBrush(Color.FromRgb(0xFA, 0xFA, 0xFA)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xDD, 0xDD, 0xDD)),
            BorderThickness = new Thickness(1),
            Child = stack,
            Margin = new Thickness(0, 0, 0, 14)
        };

        var outer = new StackPanel();
        if (!string.IsNullOrEmpty(title))
        {
            outer.Children.Add(new TextBlock
            {
                Text = Loc.T(title),
                FontSize = 13 * StratumTheme.InterfaceScale,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(2, 8, 0, 6)
            });
        }
        outer.Children.Add(card);
        return outer;
    }

    private static UIElement LabeledRow(string label, UIElement control, bool stretch = false)
    {
        var grid = new Grid { Margin = new Thickness(0, 5, 0, 5) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        if (!string.IsNullOrEmpty(label))
        {
            var lbl = new TextBlock
            {
                Text = Loc.T(label),
                FontSize = 13 * StratumTheme.InterfaceScale,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(lbl, 0);
            grid.Children.Add(lbl);
        }
        if (control is FrameworkElement fe)
        {
            fe.HorizontalAlignment = stretch ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;
            fe.VerticalAlignment = VerticalAlignment.Center;
        }
        // A row without a label spans both columns, so the control can use the 110-wide label
        // column as well.
        Grid.SetColumn(control, string.IsNullOrEmpty(label) ? 0 : 1);
        if (string.IsNullOrEmpty(label)) Grid.SetColumnSpan(control, 2);
        grid.Children.Add(control);
        return grid;
    }

    private UIElement TextRow(string label, string value, Action<string> onChange)
    {
        var tb = new TextBox
        {
            Text = value,
            FontSize = 13 * StratumTheme.InterfaceScale,
            VerticalAlignment = VerticalAlignment.Center
        };
        tb.TextChanged += (_, _) => { if (!_loading) onChange(tb.Text); };
        return LabeledRow(label, tb, stretch: true);
    }

    private UIElement Stepper(string label, int value, int min, int max, Action<int> onChange)
    {
        var count = new CountStepper(value, min,
            () => max,
            1,
            null, null, null);
        int sent = count.Current;
        count.Stepped += () =>
        {
            int v = count.Take();
            // Stepping and submitting can both report the same value. Remembering the last value
            // sent means onChange fires once per actual change.
            if (v == sent) return;
            sent = v;
            onChange(v);
        };
        count.Submitted += () =>
        {
            int v = count.Take();
            if (v == sent) return;
            sent = v;
            onChange(v);
        };
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        count.AddTo(row);
        return LabeledRow(label, row);
    }

    /// <summary>The choices one segmented row offers — shared by the writers and the popup previews.</summary>
    internal static readonly (string label, string value)[] TableExportChoices =
        Array.ConvertAll(Array.FindAll(DataExportFormats.ReportTokens, t => t != "PDF"), t => (t, t));
}
