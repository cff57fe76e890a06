using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace StratumWin.Controls;

/// <summary>A navigator-grid cell hosting an editor as its content (the cell-value /
/// Filter editors). A transparent focusable Border wraps the editor and shows the
/// grid's FocusedHeader fill while it holds keyboard focus. A peer conveys it on a
/// second channel: Invoke = the row's Enter-edit (Enter/Space on a focused cell does
/// the same) and Name/HelpText = the editor's Text/ToolTip.</summary>
internal sealed class NavigatorEditorCell : Border
{
    private readonly Brush _focusedFill;

    /// <summary>The row's Enter-edit — the peer Invoke and the double-click.</summary>
    public System.Action Open { get; set; }

    public NavigatorEditorCell(System.Action open, Brush focusedFill)
    {
        Open = open;
        _focusedFill = focusedFill;
        Focusable = true;
        // A transparent background, swapped for the grid's FocusedHeader fill on
        // keyboard focus.
        Background = Brushes.Transparent;
        GotKeyboardFocus += (_, _) => Background = _focusedFill;
        LostKeyboardFocus += (_, _) => Background = Brushes.Transparent;
        MouseLeftButtonDown += (_, e) =>
        {
            // A single click is the editor's; only a double-click opens the panel.
            if (e.ClickCount != 2) return;
            // Open is read at click time, so reassigning the property changes what later clicks
            // and Invoke do.
            Open();
            e.Handled = true;
        };
        // Enter/Space with this border itself focused (OriginalSource == the border).
        KeyDown += (_, e) =>
        {
            // KeyDown bubbles up from the hosted editor, so without this check Enter or Space
            // typed inside a TextBox or ComboBox would also open the row.
            if (!ReferenceEquals(e.OriginalSource, this)) return;
            if (e.Key is Key.Enter or Key.Space) { Open(); e.Handled = true; }
        };
    }

    protected override AutomationPeer OnCreateAutomationPeer() => new Peer(this);

    /// <summary>The editor's text for the peer name: a TextBlock's, TextBox's or
    /// ComboBox's Text; else the concatenated texts of its logical subtree. Nested
    /// button captions blend in.</summary>
    internal string SpokenText()
    {
        // This recurses through the logical tree and drops empty pieces. For example, a panel
        // holding a TextBlock "Size" and an empty TextBox gives "Size", not "Size ".
        static string Texts(System.Windows.DependencyObject d) => d switch
        {
            TextBlock t => t.Text,
            TextBox t => t.Text,
            ComboBox c => c.Text,
            _ => string.Join(
                " ",
                LogicalTreeHelper.GetChildren(d).OfType<DependencyObject>().Select(Texts)
                    .Where(s => s.Length > 0)),
        };
        return Texts(this);
    }

    /// <summary>The first non-empty string ToolTip found walking down through the
    /// Decorator children.</summary>
    internal string HelpText()
    {
        UIElement? e = this;
        while (e is FrameworkElement fe)
        {
            if (fe.ToolTip is string tt && tt.Length > 0) return tt;
            // The walk stops at the first element that isn't a Decorator, or at a null Child, so
            // tooltips deeper inside a panel are never seen.
            e = (fe as Decorator)?.Child;
        }
        // Returning an empty string lets GetHelpTextCore return "" rather than null.
        return "";
    }

    /// <summary>The cell is a button-ish control, so UIA's Invoke runs the Open
    /// delegate — not the bare Control fallback.</summary>
    private sealed class Peer(NavigatorEditorCell cell) : FrameworkElementAutomationPeer(cell), IInvokeProvider
    {
        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Button;
        protected override string GetClassNameCore() => "NavigatorEditorCell";
        protected override bool IsKeyboardFocusableCore() => true;

        protected override string GetNameCore()
        {
            var n = base.GetNameCore();
            // An explicitly set name, such as AutomationProperties.Name, wins; the editor's text
            // is only the fallback when that is empty.
            return string.IsNullOrEmpty(n) ? cell.SpokenText() : n;
        }

        protected override string GetHelpTextCore()
        {
            var h = base.GetHelpTextCore();
            return string.IsNullOrEmpty(h) ? cell.HelpText() : h;
        }

        /// <summary>
        /// Only Invoke is answered by this peer; every other pattern is left to the base.
        /// </summary>
        public override object? GetPattern(PatternInterface patternInterface) =>
            patternInterface == PatternInterface.Invoke ? this : base.GetPattern(patternInterface);

        void IInvokeProvider.Invoke()
        {
            // UI Automation expects Invoke on a disabled element to throw
            // ElementNotEnabledException rather than do nothing, so Open never runs while the cell
            // is disabled.
            if (!IsEnabled()) throw new ElementNotEnabledException();
            cell.Open();
        }
    }
}
