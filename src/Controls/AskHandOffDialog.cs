/*
 * Builds a modal choice window with three wrapped prose blocks over a row of three buttons.
 * `replyToCloud` only changes which question and disclosure texts are fetched. Each button stores
 * its own token in `Choice`, sets `DialogResult` to true and closes the window. Closing it any
 * other way leaves `Choice` unset.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

public sealed class AskHandOffDialog : Window
{
    public const double DesignWidth = 440;
    private const double Margin20 = 20;

    /// <summary>
    /// Holds "never", "ask" or "always", the token of the clicked button. It is null if no button
    /// was used.
    /// </summary>
    public string Choice { get; private set; }

    public AskHandOffDialog(Window owner, bool replyToCloud = false)
    {
        // The question text also serves as the window title.
        var question   = AskQuestions.HandOffText(replyToCloud ? "replyQuestion" : "question");
        var disclosure = AskQuestions.HandOffText(replyToCloud ? "replyDisclosure" : "disclosure");
        Title = question;
        Owner = owner;
        // With `NoResize`, the window's size comes entirely from its content. That size is at
        // least the row's `MinWidth` plus the body margins.
        SizeToContent             = SizeToContent.WidthAndHeight;
        WindowStartupLocation     = WindowStartupLocation.CenterOwner;
        ResizeMode                = ResizeMode.NoResize;
        FontFamily                = new System.Windows.Media.FontFamily("Segoe UI");
        FontSize                  = 13 * StratumTheme.InterfaceScale;

        // Spacing scales with the interface. At a scale of 1.5, the row is at least 600 wide and
        // the body margin is 30.
        var s = StratumTheme.InterfaceScale;
        var root = new DockPanel { MinWidth = 400 * s };

        var body = new StackPanel { Margin = new Thickness(Margin20 * s) };
        // Each prose block is bound to the button row's width so it wraps
        // instead of widening the dialog.
        body.Children.Add(Prose(root, new TextBlock
        {
            Text       = question,
            FontSize   = 14 * StratumTheme.InterfaceScale,
            FontWeight = FontWeights.SemiBold,
            Margin     = new Thickness(0, 0, 0, 8),
        }));
        body.Children.Add(Prose(root, new TextBlock
        {
            Text     = disclosure,
            FontSize = StratumTheme.SubheadlineSize,
            Opacity  = 0.75,
            Margin   = new Thickness(0, 0, 0, 8),
        }));
        body.Children.Add(Prose(root, new TextBlock
        {
            Text     = Loc.T("You can change this at any time in Preferences ▸ Ask Stratum."),
            FontSize = StratumTheme.CaptionSize,
            Opacity  = 0.6,
            Margin   = new Thickness(0, 0, 0, 12),
        }));

        // "Never" docks left. As the last `DockPanel` child, `rightPanel` fills the rest and
        // right-aligns "Ask" and "Always".
        var never = Button(AskQuestions.HandOffText("sheetNever"), "never");
        DockPanel.SetDock(never, Dock.Left);
        root.Children.Add(never);

        var rightPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        rightPanel.Children.Add(Button(AskQuestions.HandOffText("sheetAsk"), "ask"));
        var always = Button(AskQuestions.HandOffText("sheetAlways"), "always");
        // `IsDefault` lets Enter choose "Always".
        always.IsDefault = true;
        always.Margin = new Thickness(8, 0, 0, 0);
        rightPanel.Children.Add(always);
        root.Children.Add(rightPanel);

        // The button row goes last so it sits below the prose, whose widths follow its
        // `ActualWidth`.
        body.Children.Add(root);
        Content = body;
    }

    private static TextBlock Prose(FrameworkElement measure, TextBlock block)
    {
        block.TextWrapping = TextWrapping.Wrap;
        block.HorizontalAlignment = HorizontalAlignment.Left;
        // The bound width makes long text wrap at the row's width.
        block.SetBinding(FrameworkElement.WidthProperty, new System.Windows.Data.Binding("ActualWidth") { Source = measure });
        return block;
    }

    private Button Button(string label, string token)
    {
        var b = new Button { Content = label, MinWidth = 110 };
        b.Click += (_, _) => { Choice = token; DialogResult = true; Close(); };
        return b;
    }
}
