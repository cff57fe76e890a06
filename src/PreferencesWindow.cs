using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;

namespace StratumWin;

/// <summary>
/// Preferences: the user's settings among those <see cref="PreferenceScopes"/> names, one field each,
/// on a page by what it changes (general, numbers, charts, datasheet) or on Ask Stratum, and the
/// licence page. An edit is saved, handed to the engine and repainted in the open windows through
/// <see cref="PreferenceEditPipeline"/>.
/// </summary>
internal sealed class PreferencesWindow : Window
{
    /// <summary>Keys the program keeps for itself, not settings: the answers to its consent questions
    /// and notices, the allowance period it last warned of, the reading pipeline the service sends, and
    /// the docks' widths.</summary>
    private static readonly HashSet<string> Kept =
    [
        nameof(Preferences.AskStratumConsentAsked), nameof(Preferences.AskCloudConsentAsked),
        nameof(Preferences.AskStratumLocalNoticeShown), nameof(Preferences.AskAllowanceWarnedFor),
        nameof(Preferences.CloudReadingPipeline), nameof(Preferences.ChartInspectorWidth),
        nameof(Preferences.OrganizeWidth), nameof(Preferences.WorkflowWidth), nameof(Preferences.AskWidth),
    ];

    private static PreferencesWindow? _open;

    private Preferences _prefs = Preferences.Load();
    private readonly PreferenceEditPipeline _pipeline;
    private readonly TabControl _tabs = new() { Margin = new Thickness(8) };

    private PreferencesWindow()
    {
        Title = Loc.T("Preferences");
        Width = 640;
        Height = 600;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        _pipeline = new PreferenceEditPipeline(Persist, () => _prefs.ApplyToEngine(), Repaint,
            new DispatcherSettleScheduler(), TimeSpan.FromMilliseconds(250));
        foreach (var page in new[] { Loc.T("General"), Loc.T("Numbers"), Loc.T("Charts"), Loc.T("Datasheet"), Loc.T("Ask Stratum") })
            _tabs.Items.Add(new TabItem { Header = page, Content = BuildPage(page) });
        if (App.License is { } license)
            _tabs.Items.Add(new TabItem { Header = Loc.T("License"), Content = new LicenseAccountPanel(license, this) });
        Content = _tabs;
        // A repaint still waiting for its settle lands before the window goes.
        Closed += (_, _) =>
        {
            _pipeline.Flush();
            _open = null;
        };
    }

    /// <summary>Shows the one preferences window over <paramref name="owner"/>.</summary>
    public static void Present(Window owner)
    {
        if (_open is null)
        {
            _open = new PreferencesWindow();
            if (owner.IsVisible) _open.Owner = owner;
            _open.Show();
        }
        _open.Activate();
    }

    /// <summary>The page a setting is shown on: the answerer's and the cloud readings' settings on Ask
    /// Stratum, appearance with the general settings, then numbers, charts and datasheet by the first
    /// part of the window they change.</summary>
    private static string PageOf(string key, PreferenceScope scope) =>
        key.StartsWith("Ask") || key.StartsWith("CloudReading") ? Loc.T("Ask Stratum")
        : (scope & PreferenceScope.Appearance) != 0 ? Loc.T("General")
        : (scope & PreferenceScope.Numbers) != 0 ? Loc.T("Numbers")
        : (scope & PreferenceScope.Graphics) != 0 ? Loc.T("Charts")
        : (scope & PreferenceScope.Typography) != 0 ? Loc.T("Datasheet")
        : Loc.T("General");

    private UIElement BuildPage(string page)
    {
        var grid = new Grid { Margin = new Thickness(12) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        foreach (var (key, scope) in PreferenceScopes.All)
        {
            if (Kept.Contains(key) || PageOf(key, scope) != page) continue;
            var property = typeof(Preferences).GetProperty(key);
            if (property is null || Editor(property, scope) is not { } editor) continue;
            int row = grid.RowDefinitions.Count;
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new TextBlock { Text = Loc.EnumLabel(key), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 3, 12, 3) };
            Grid.SetRow(label, row);
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            grid.Children.Add(label);
            grid.Children.Add(editor);
        }
        return new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = grid };
    }

    /// <summary>The field of one setting, by its type; null for a setting kept as a list.</summary>
    private FrameworkElement? Editor(PropertyInfo property, PreferenceScope scope)
    {
        var key = property.Name;
        if (key == nameof(Preferences.CloudReadingProvider)) return OwnKeyEditor(scope);
        if (property.PropertyType == typeof(bool))
        {
            var box = new CheckBox { IsChecked = (bool)property.GetValue(_prefs)!, Margin = new Thickness(0, 3, 0, 3), VerticalAlignment = VerticalAlignment.Center };
            box.Checked += (_, _) => Commit(scope, () => property.SetValue(_prefs, true));
            box.Unchecked += (_, _) => Commit(scope, () => property.SetValue(_prefs, false));
            return box;
        }
        bool fontSize = property.PropertyType == typeof(double) && (key.EndsWith("FontSize") || key.EndsWith("TextSize"));
        Func<string>? show = property.PropertyType switch
        {
            _ when fontSize => () => FontSizeField.Text((double)property.GetValue(_prefs)!),
            var t when t == typeof(int) => () => ((int)property.GetValue(_prefs)!).ToString(CultureInfo.CurrentCulture),
            var t when t == typeof(double) => () => ((double)property.GetValue(_prefs)!).ToString(CultureInfo.CurrentCulture),
            var t when t == typeof(string) => () => (string)property.GetValue(_prefs)! ?? "",
            _ => null,
        };
        if (show is null) return null;
        var field = new TextBox { Text = show(), Margin = new Thickness(0, 3, 0, 3), MinWidth = 160, HorizontalAlignment = HorizontalAlignment.Left };
        void Take()
        {
            if (field.Text != show() && Parse(property, fontSize, field.Text) is { } value)
                Commit(scope, () => Store(property, value));
            // A rejected entry shows the stored value again; an accepted one shows it as stored.
            field.Text = show();
        }
        field.LostFocus += (_, _) => Take();
        field.KeyDown += (_, e) => { if (e.Key == Key.Enter) Take(); };
        return field;
    }

    /// <summary>The own-key answerer's provider, chosen from the cloud models offered for one's own key;
    /// a box that stores the provider's API key in the credential store, never in the preferences; and
    /// a line naming the provider and whether its key is saved.</summary>
    private FrameworkElement OwnKeyEditor(PreferenceScope scope)
    {
        var choices = AskAnswererNative.OwnKeyPicker();
        var stored = AskAnswererNative.OwnKeyProviderId(_prefs.CloudReadingProvider);
        var picker = new ComboBox { ItemsSource = choices, DisplayMemberPath = nameof(CloudReadingNative.PickerChoice.Label),
            SelectedItem = choices.FirstOrDefault(c => c.Id == stored), MinWidth = 160, HorizontalAlignment = HorizontalAlignment.Left };
        var keyBox = new PasswordBox { MinWidth = 160, Margin = new Thickness(0, 3, 0, 0), HorizontalAlignment = HorizontalAlignment.Left,
            ToolTip = Loc.T("Your API key for this provider, kept on this computer") };
        var status = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.Gray, Margin = new Thickness(0, 3, 0, 0) };
        void ShowStatus() => status.Text = AskAnswererFlow.OwnKeyProvider(_prefs) is { } provider
            ? AskAnswererNative.OwnKeyLine(provider.DisplayName, ProviderCredentialStore.HasKey(provider.Id)) : "";
        picker.SelectionChanged += (_, _) =>
        {
            if (picker.SelectedItem is not CloudReadingNative.PickerChoice choice) return;
            Commit(scope, () => _prefs.CloudReadingProvider = choice.Id);
            ShowStatus();
        };
        void SaveKey()
        {
            if (keyBox.Password.Length == 0 || AskAnswererFlow.OwnKeyProvider(_prefs) is not { } provider) return;
            if (!ProviderCredentialStore.Save(provider.Id, keyBox.Password))
                MessageBox.Show(this, Loc.T("The key could not be saved on this computer."), Loc.T("Ask Stratum"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            keyBox.Clear();
            ShowStatus();
        }
        keyBox.LostFocus += (_, _) => SaveKey();
        keyBox.KeyDown += (_, e) => { if (e.Key == Key.Enter) SaveKey(); };
        ShowStatus();
        var panel = new StackPanel { Margin = new Thickness(0, 3, 0, 3) };
        panel.Children.Add(picker);
        panel.Children.Add(keyBox);
        panel.Children.Add(status);
        return panel;
    }

    /// <summary>The typed text as the setting's value; null when it is not one.</summary>
    private static object? Parse(PropertyInfo property, bool fontSize, string text)
    {
        if (fontSize)
            return FontSizeField.Read(text, out double size) == FontSizeField.Result.Size ? size : null;
        if (property.PropertyType == typeof(int))
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int n) ? n : null;
        if (property.PropertyType == typeof(double))
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ? d : null;
        return text;
    }

    /// <summary>Stores a value; the print figure's width, unit and resolution go through their own
    /// setters, which keep them in bounds.</summary>
    private void Store(PropertyInfo property, object value)
    {
        switch (property.Name)
        {
            case nameof(Preferences.ChartPrintWidth): _prefs.SetChartPrintWidth((double)value); break;
            case nameof(Preferences.ChartPrintDpi): _prefs.SetChartPrintResolution((double)value); break;
            case nameof(Preferences.ChartPrintWidthUnit): _prefs.SetChartPrintWidthUnit((string)value); break;
            default: property.SetValue(_prefs, value); break;
        }
    }

    /// <summary>An edit loads the saved settings afresh and changes only its own, so what the program
    /// saved while the window was open (consent answers, dock widths, trusted code) is kept.</summary>
    private void Commit(PreferenceScope scope, Action change)
    {
        _prefs = Preferences.Load();
        change();
        _pipeline.Edit(scope, incidental: false);
    }

    private void Persist()
    {
        if (!_prefs.Save())
            MessageBox.Show(this, Preferences.LastSaveError ?? "", Loc.T("Could not save the preferences"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    /// <summary>Every open document window takes the change for the scopes edited.</summary>
    private static void Repaint(PreferenceScope scope)
    {
        foreach (var window in Application.Current.Windows.OfType<MainWindow>())
            window.ApplyPreferencesToThisWindow(scope);
    }
}
