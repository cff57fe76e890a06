/*
 * Keeps a list of timestamped runs of log lines and shows them as one read-only text, under a bar
 * with a show/hide toggle and copy and clear buttons, topped by a drag grip that resizes the body.
 * Note is the entry point: it calls the static Add, which appends and trims the list, then Render
 * rebuilds the whole text and Show opens the body. The list given to the constructor is kept by
 * reference, not copied, so any other holder sees the same entries, including additions and
 * clears. Show affects only the body and grip; the bar stays visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>The workflow's own log: the lines each run's Log blocks wrote,
/// newest last, with copy and clear buttons and a collapsible, resizable body.
/// Shared by both tabs.</summary>
internal sealed partial class WorkflowLogPanel : DockPanel
{
    /// <summary>
    /// Each entry is one run's lines with the time it was added; the time is stored but neither
    /// shown nor copied.
    /// </summary>
    private readonly List<(DateTime At, IReadOnlyList<string> Lines)> _entries;
    private readonly TextBox _text;
    private readonly TextBlock _chevron;
    private readonly Button _toggle, _copy, _clear;
    private readonly Border _grip, _body;
    private double _height = 140;
    private bool _shown;

    /// <summary>
    /// The grip and bar dock to the top, and the body, added last, fills what is left. Render then
    /// Show(false) starts the panel collapsed, holding either the placeholder or the passed-in
    /// entries' text.
    /// </summary>
    public WorkflowLogPanel(List<(DateTime, IReadOnlyList<string>)>? entries = null)
    {
        _text = new TextBox
        {
            IsReadOnly = true, TextWrapping = TextWrapping.Wrap, BorderThickness = new Thickness(0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily("Consolas"), Padding = new Thickness(6),
            Background = Brushes.Transparent
        };
        _chevron = new TextBlock { FontFamily = new FontFamily("Segoe MDL2 Assets"), Width = 14, VerticalAlignment = VerticalAlignment.Center };
        _toggle = new Button { Background = Brushes.Transparent, BorderThickness = new Thickness(0), Padding = new Thickness(2, 0, 2, 0) };
        _copy = Tool("\uE8C8", "Copy the log");
        _clear = Tool("\uE74D", "Clear the log");
        _grip = new Border { Height = 6, Background = Brushes.Transparent, Cursor = Cursors.SizeNS };
        _entries = entries ?? new List<(DateTime, IReadOnlyList<string>)>();

        _toggle.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { _chevron, new TextBlock { Text = Loc.T("Log") } }
        };
        _toggle.Click += (_, _) => Show(!_shown);
        // Copy is skipped when empty, so the placeholder text never reaches the clipboard.
        _copy.Click += (_, _) => { if (_entries.Count > 0) Clipboard.SetText(Text()); };
        _clear.Click += (_, _) => { _entries.Clear(); Render(); };

        var bar = new DockPanel { Margin = new Thickness(8, 3, 8, 3) };
        DockPanel.SetDock(_clear, Dock.Right);
        DockPanel.SetDock(_copy, Dock.Right);
        bar.Children.Add(_clear);
        bar.Children.Add(_copy);
        bar.Children.Add(_toggle);
        _toggle.HorizontalAlignment = HorizontalAlignment.Left;

        _body = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0), Child = _text, Height = _height };
        WireGrip();
        var gripTop = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 1, 0, 0), Child = _grip };
        DockPanel.SetDock(gripTop, Dock.Top);
        DockPanel.SetDock(bar, Dock.Top);
        Children.Add(gripTop);
        Children.Add(bar);
        Children.Add(_body);
        Render();
        Show(false);
    }

    /// <summary>Dragging the grip resizes the body: up makes it taller, down shorter, never below
    /// a few lines.</summary>
    private void WireGrip()
    {
        // These locals are captured by all three handlers, so a drag's start point and start
        // height persist between events.
        double startY = 0, startHeight = 0;
        _grip.MouseLeftButtonDown += (_, e) =>
        {
            startY = e.GetPosition(null).Y;
            startHeight = _height;
            // Capturing the mouse keeps MouseMove arriving even when the pointer leaves the
            // six-pixel grip.
            _grip.CaptureMouse();
            e.Handled = true;
        };
        _grip.MouseMove += (_, e) =>
        {
            if (!_grip.IsMouseCaptured) return;
            // Moving up lowers Y, so the height grows: from 140 at Y 500, moving to 460 gives 180,
            // while moving down to 650 gives -10, held at 48.
            _height = Math.Max(48, startHeight + startY - e.GetPosition(null).Y);
            _body.Height = _height;
        };
        _grip.MouseLeftButtonUp += (_, _) => _grip.ReleaseMouseCapture();
    }

    private static Button Tool(string glyph, string tip) => new()
    {
        Content = glyph,
        FontFamily = new FontFamily("Segoe MDL2 Assets"),
        Background = Brushes.Transparent,
        BorderThickness = new Thickness(0),
        Padding = new Thickness(4, 1, 4, 1),
        Margin = new Thickness(4, 0, 0, 0),
        ToolTip = Loc.T(tip)
    };

    /// <summary>
    /// An empty run returns early, so the panel neither opens nor scrolls.
    /// </summary>
    public void Note(IReadOnlyList<string> lines)
    {
        if (!Add(_entries, lines)) return;
        Render();
        Show(true);                       // a new log line is worth seeing
        _text.ScrollToEnd();
    }

    /// <summary>Append a copy of one run's lines with the current time and
    /// drop the oldest entries beyond the native limit; an empty run adds
    /// nothing and returns false.</summary>
    public static bool Add(List<(DateTime At, IReadOnlyList<string> Lines)> entries, IReadOnlyList<string> lines)
    {
        if (lines.Count == 0) return false;
        // ToList stores a copy, so later changes to the caller's list don't alter the log.
        entries.Add((DateTime.Now, lines.ToList()));
        int limit = StratumNative.WorkflowLogLimit();
        // Trimming from the front keeps the newest entries: with a limit of 3 and 4 entries, the
        // single oldest is removed.
        if (entries.Count > limit) entries.RemoveRange(0, entries.Count - limit);
        return true;
    }

    /// <summary>
    /// Lines within one run are joined by newlines, and runs are separated by a blank line.
    /// </summary>
    private string Text() => string.Join("\n\n", _entries.Select(e => string.Join("\n", e.Lines)));

    private void Render()
    {
        _text.Text = _entries.Count == 0
            ? Loc.T("Nothing logged yet. A Log block’s line shows here when the workflow runs.")
            : Text();
        _text.Foreground = _entries.Count == 0 ? Brushes.Gray : SystemColors.ControlTextBrush;
        // Copy and clear are disabled while the list is empty.
        _copy.IsEnabled = _clear.IsEnabled = _entries.Count > 0;
    }

    private void Show(bool shown)
    {
        _shown = shown;
        // Hiding collapses both body and grip, so the panel shrinks to the bar and the grip can't
        // be dragged while hidden.
        _body.Visibility = _grip.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        _chevron.Text = shown ? "\uE70D" : "\uE76C";
        _toggle.ToolTip = Loc.T(shown ? "Hide the log" : "Show the log");
    }
}
