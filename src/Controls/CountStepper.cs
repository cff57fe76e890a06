using System;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls;

/// <summary>
/// Bounded-integer editor: a `TextBox` between `−` and `+` `Button`s. Typed text stays a draft
/// until it is committed; Enter and focus loss hand off to the commit callback.
/// </summary>
public sealed class CountStepper
{
    private static Button MakeButton(string glyph)
    {
        var b = new Button { Content = glyph, Width = 22, Padding = new Thickness(0), VerticalAlignment = VerticalAlignment.Center };
        return b;
    }

    private readonly Button _minus, _plus;
    private readonly TextBox _box;
    private Action? _onChange;
    private Action? _onCommit;

    public Button Minus => _minus; public TextBox Box => _box; public Button Plus => _plus;

    /// <summary>Raised when a − or + press changed the value.</summary>
    public event Action Stepped { add => _onChange += value; remove => _onChange -= value; }

    /// <summary>Raised on Enter and on focus loss; the handler calls <see cref="Take"/>.</summary>
    public event Action Submitted { add => _onCommit += value; remove => _onCommit -= value; }

    /// <summary>
    /// A stepper showing <paramref name="value"/> clamped to [min, max()]. <paramref name="box"/> is the
    /// caller's own field, if any; <paramref name="format"/> and <paramref name="parse"/> default to the
    /// whole-number field text and the engine's integer draft rule.
    /// </summary>
    public CountStepper(int value, int min, Func<int> max, int step = 1, TextBox? box = null,
        Func<int, string>? format = null, Func<string, int?>? parse = null)
    {
        _min = min;
        _max = max;
        _step = step;
        _format = format ?? (n => Native.StatsFormat.FieldTextWhole(n));
        _parse = parse ?? ParseDraft;
        _minus = MakeButton("\u2212");
        _plus = MakeButton("+");
        _box = box ?? new TextBox
        {
            MinWidth = 40,
            Margin = new Thickness(4, 0, 4, 0),
            TextAlignment = TextAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Current = Math.Clamp(value, _min, Max);
        Show(Current);
        _box.TextChanged += OnTextChanged;
        _box.LostFocus += OnLostFocus;
        _box.KeyDown += OnKeyDown;
        _minus.Click += OnMinusClick;
        _plus.Click += OnPlusClick;
    }

    private readonly int _min;
    private readonly Func<int> _max;
    private readonly int _step;
    private readonly Func<int, string> _format;
    private readonly Func<string, int?> _parse;
    public int Current { get; private set; }
    // Floored at _min so an upper bound below the minimum never inverts the clamp range.
    private int Max => Math.Max(_min, _max());

    // Draft state: TextChanged only records the typed text. _settingText keeps programmatic box
    // updates from counting as typing.
    private bool _settingText;
    private string? _typed;

    /// <summary>Append `−` / box / `+` to the caller's row.</summary>
    public void AddTo(Panel row)
    {
        row.Children.Add(Minus);
        row.Children.Add(Box);
        row.Children.Add(Plus);
    }

    /// <summary>Commits the typed draft: a parsed value is clamped to the bounds, unparseable
    /// text reverts to the current value.</summary>
    public int Take()
    {
        // With no draft pending, nothing is parsed and the box is left as it is.
        if (_typed == null) return Current;
        // When the text does not parse, Current is kept; the draft is still discarded and Show
        // rewrites the box with the current value.
        if (_parse(_typed) is { } v)
            Current = Math.Clamp(v, _min, Max);
        _typed = null;
        Show(Current);
        return Current;
    }

    /// <summary>Install a value as the displayed one, clamped to the bounds.</summary>
    public void Set(int value)
    {
        // Set does not invoke _onChange; only stepping with the buttons does.
        Current = Math.Clamp(value, _min, Max);
        _typed = null;
        Show(Current);
    }

    private void Show(int v)
    {
        var text = _format(v);
        if (Box.Text == text) return;
        // The flag is cleared right after the assignment because TextChanged fires synchronously
        // inside it.
        _settingText = true;          // no programmatic change may re-enter the TextChanged → _typed path
        Box.Text = text;
        _settingText = false;
    }

    private int? ParseDraft(string text)
        => Native.StatsFormat.CommittedIntegerDraft(text, int.MinValue, _min, Max);

    private void OnTextChanged(object s, TextChangedEventArgs e)
    {
        if (!_settingText) _typed = Box.Text;
    }

    /// <summary>
    /// Enter and focus loss do not commit directly; they call the owner's commit callback, which is
    /// expected to call Take.
    /// </summary>
    private void OnLostFocus(object s, RoutedEventArgs e) => _onCommit?.Invoke();

    private void OnKeyDown(object s, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Return)
            _onCommit?.Invoke();
    }

    private void OnMinusClick(object s, RoutedEventArgs e) => Step(-_step);
    private void OnPlusClick(object s, RoutedEventArgs e) => Step(_step);

    /// <summary>Step from the committed value: pending draft text is committed first.</summary>
    private void Step(int delta)
    {
        // The pending draft is committed first, so a step of 5 on typed text "12" over a committed
        // value of 3 gives 17, not 8.
        Take();
        var n = Math.Clamp(Current + delta, _min, Max);
        // At a bound the clamp leaves the value unchanged, so no change is raised.
        if (n == Current) return;
        Current = n;
        Show(Current);
        _onChange?.Invoke();
    }
}
