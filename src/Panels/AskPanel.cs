using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Panels;

/// <summary>
/// Ask Stratum, the dock beside the cards: a question in plain words goes to the answerer the
/// preferences choose, and the answer comes back as lines, cards to make and replies to tap. The
/// panel also reads a card (Explain) and reports follow-ups made elsewhere.
/// </summary>
public sealed partial class AskPanel : Border
{
    /// <summary>The local answerer every panel uses; null when this build ships none.</summary>
    public static ILocalAskProvider? DefaultLocal { get; set; }

    /// <summary>Close requested by the header ✕.</summary>
    public event Action? CloseRequested;
    /// <summary>A card of an answer the person chose to make.</summary>
    public event Action<AskCard>? OfferAccepted;
    /// <summary>An answer built these analyses outright.</summary>
    public event Action<IReadOnlyList<string>>? CardsBuilt;
    /// <summary>An answer changed the table's columns.</summary>
    public event Action? TableChanged;
    /// <summary>The person chose to pick from the list of analyses instead (Guide Me).</summary>
    public event Action? ListDoorChosen;
    /// <summary>The card on screen (analysis id and title, empty when none), sent with each question.</summary>
    public Func<(string Analysis, string Title)>? OnScreenCard { get; set; }

    private Dataset _ds;
    private Func<string, string> _tableName = _ => "";
    private bool _showsStrip;
    private readonly StackPanel _transcript = new() { Margin = new Thickness(12, 8, 12, 8) };
    private readonly ScrollViewer _scroll;
    private readonly TextBox _composer;
    private readonly Button _send;
    private readonly TextBlock _tableLine;
    /// <summary>The plans an answer holds for a reply; the next reply goes to them, not to the answerer.</summary>
    private string? _pendingJson;
    /// <summary>The hosted service's continuation token from the last answer.</summary>
    private string? _followup;
    /// <summary>The analysis the last answer built, which the engine watches for drift.</summary>
    private string? _locked;
    private bool _busy;

    public AskPanel(Dataset ds)
    {
        InteractionTargets.SetArea(this, InteractionArea.Ask);
        _ds = ds;
        Width = EngineConstants.AskDock.Clamp(Preferences.Load().AskWidth);
        Background = new SolidColorBrush(StratumTheme.WindowBackground);
        BorderBrush = new SolidColorBrush(StratumTheme.Separator);
        BorderThickness = new Thickness(1, 0, 0, 0);

        var root = new DockPanel();
        var header = BuildHeader();
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);
        _tableLine = new TextBlock
        {
            Margin = new Thickness(12, 0, 12, 6),
            FontSize = StratumTheme.SubheadlineSize,
            Foreground = StratumTheme.SecondaryText,
            Visibility = Visibility.Collapsed,
        };
        DockPanel.SetDock(_tableLine, Dock.Top);
        root.Children.Add(_tableLine);

        _composer = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MaxLength = EngineConstants.Ask.MaxLength,
            MinLines = EngineConstants.Ask.ComposerMinRows,
            MaxLines = EngineConstants.Ask.ComposerMaxRows,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontSize = StratumTheme.BodySize,
            ToolTip = Loc.T("Ask a question about your data"),
        };
        // Enter asks; Shift+Enter starts a new line.
        _composer.PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) return;
            e.Handled = true;
            AskTyped();
        };
        _send = new Button { Content = Loc.T("Ask"), MinWidth = 70, Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
        _send.Click += (_, _) => AskTyped();
        var composerBox = new StackPanel { Margin = new Thickness(12, 6, 12, 12) };
        composerBox.Children.Add(_composer);
        composerBox.Children.Add(_send);
        DockPanel.SetDock(composerBox, Dock.Bottom);
        root.Children.Add(composerBox);

        _scroll = new ScrollViewer { Content = _transcript, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        root.Children.Add(_scroll);
        Child = root;
    }

    /// <summary>Title and close.</summary>
    private DockPanel BuildHeader()
    {
        var bar = new DockPanel { Margin = new Thickness(12, 8, 8, 8) };
        var close = new Button
        {
            Content = "✕", FontSize = 11 * StratumTheme.InterfaceScale, Padding = new Thickness(6, 2, 6, 2),
            Background = Brushes.Transparent, BorderThickness = new Thickness(0), Cursor = Cursors.Hand,
            ToolTip = Loc.T("Hide Ask Stratum Panel"),
        };
        close.Click += (_, _) => CloseRequested?.Invoke();
        DockPanel.SetDock(close, Dock.Right);
        bar.Children.Add(close);
        bar.Children.Add(new TextBlock
        {
            Text = Loc.T("Ask Stratum"),
            FontSize = StratumTheme.HeadlineSize, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        });
        return bar;
    }

    /// <summary>Points the panel at another table. A new table starts a new conversation; with the
    /// table strip showing, the panel names the table it asks about.</summary>
    public void SwitchTable(Dataset ds, Func<string, string> tableName, bool showsStrip)
    {
        if (!ReferenceEquals(ds, _ds))
        {
            _pendingJson = null;
            _followup = null;
            _locked = null;
        }
        _ds = ds;
        _tableName = tableName;
        _showsStrip = showsStrip;
        _tableLine.Text = Loc.T("Asking about {0}", tableName(ds.TableKey));
        _tableLine.Visibility = showsStrip ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Puts the caret in the question box (once the panel is shown).</summary>
    public void FocusComposer() =>
        Dispatcher.BeginInvoke(() => { _composer.Focus(); Keyboard.Focus(_composer); }, DispatcherPriority.Input);

    /// <summary>Re-reads the width and the text size from the preferences.</summary>
    public void ReapplyPreferences()
    {
        Width = EngineConstants.AskDock.Clamp(Preferences.Load().AskWidth);
        _composer.FontSize = StratumTheme.BodySize;
    }

    /// <summary>A follow-up made from an answer (in this table or another): its line, and where it was made.</summary>
    public void ShowFollowUpReport(string line, Dataset madeIn, string madeCard)
    {
        if (!string.IsNullOrEmpty(line)) AddLine(line);
        if (_showsStrip && madeIn is not null && madeIn.Handle != _ds.Handle)
            AddLine(Loc.T("Made in {0}.", _tableName(madeIn.TableKey)), faint: true);
    }

    // ---- The transcript ----

    private void AddQuestion(string text)
    {
        _transcript.Children.Add(new Border
        {
            Background = new SolidColorBrush(StratumTheme.ControlBackground),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(24, 8, 0, 4),
            HorizontalAlignment = HorizontalAlignment.Right,
            Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, FontSize = StratumTheme.BodySize },
        });
        ScrollToEnd();
    }

    private TextBlock AddLine(string text, bool faint = false)
    {
        var block = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 4),
            FontSize = faint ? StratumTheme.SubheadlineSize : StratumTheme.BodySize,
        };
        if (faint) block.Foreground = StratumTheme.SecondaryText;
        _transcript.Children.Add(block);
        ScrollToEnd();
        return block;
    }

    private void AddHeading(string text)
    {
        _transcript.Children.Add(new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeights.SemiBold,
            FontSize = StratumTheme.BodySize,
            Margin = new Thickness(0, 10, 0, 4),
        });
        ScrollToEnd();
    }

    private void ScrollToEnd() => Dispatcher.BeginInvoke(() => _scroll.ScrollToEnd(), DispatcherPriority.Background);

    private void SetBusy(bool busy)
    {
        _busy = busy;
        _send.IsEnabled = !busy;
    }
}
