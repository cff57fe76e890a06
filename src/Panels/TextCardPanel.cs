using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp;
using StratumWin.Charts;
using StratumWin.Native;

namespace StratumWin.Panels;

/// <summary>A text card: its number or its text, drawn as the engine lays the card out, with
/// the Format inspector docked on the right.</summary>
public sealed class TextCardPanel : AnalysisPanel
{
    private readonly string _id;
    private readonly TextCardView _view;
    private readonly TextCardInspector _format;
    private readonly DockPanel _dock = new();

    public TextCardPanel(Dataset ds, string id) : base(ds)
    {
        _id = id;
        _view = new TextCardView(new TextCardImageSource(ds, id));
        _format = new TextCardInspector(settings: Settings, edit: Edit) { Sources = ds, Visibility = Visibility.Collapsed };
        _format.CloseRequested += () => SetInspectorVisible(false);
        // A text card has no options of its own to put on a bar.
        Bar.Visibility = Visibility.Collapsed;
        DockPanel.SetDock(_format, Dock.Right);
        _dock.Children.Add(_format);
        _dock.Children.Add(_view);
        Host.Content = _dock;
    }

    public override string AnalysisId => _id;

    public override IChartImageSource? Chart => new TextCardImageSource(Ds, _id);

    public override bool InspectorVisible => _inspectorVisible;

    public override void SetInspectorVisible(bool on)
    {
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on) _format.Refresh();
        _format.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
        RaiseInspectorVisibility(on);
    }

    protected override void ReloadContent() => _view.InvalidateVisual();

    /// <summary>The card's settings as the engine stored them; null when it has none.</summary>
    private JsonObject? Settings()
    {
        var json = StratumNative.TakeString(StratumNative.TextCardSettingsJsonPtr(Ds.Handle, _id));
        return string.IsNullOrEmpty(json) ? null : JsonNode.Parse(json) as JsonObject;
    }

    /// <summary>Applies one change to the settings and redraws the card. A
    /// <paramref name="live"/> change (a field being typed in) keeps the inspector's rows; any
    /// other builds them again, as a change can show or hide rows.</summary>
    private void Edit(Action<JsonObject> change, bool live)
    {
        var settings = Settings() ?? new JsonObject();
        change(settings);
        if (Ds.SetTextCardSettings(_id, settings))
        {
            _view.InvalidateVisual();
            RaiseChanged();
        }
        if (!live) Dispatcher.BeginInvoke(_format.Refresh);
    }

    /// <summary>The card drawn by its picture, at the screen's pixel density.</summary>
    private sealed class TextCardView(TextCardImageSource picture) : FrameworkElement
    {
        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            double w = ActualWidth, h = ActualHeight;
            if (w < 1 || h < 1) return;
            var png = picture.EncodeBitmap(w, h, (float)VisualTreeHelper.GetDpi(this).PixelsPerDip,
                SKEncodedImageFormat.Png, 100);
            if (png == null) return;
            dc.DrawImage(Thumbnails.ToBitmap(png), new Rect(0, 0, w, h));
        }
    }
}
