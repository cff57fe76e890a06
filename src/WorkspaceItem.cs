using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using StratumWin.Model;
using StratumWin.Theme;

namespace StratumWin;

/// <summary>
/// One card row of the window's sidebar: the datasheet or an analysis, its titles, its built view
/// and thumbnail, and where it stands among montages and drill-down children.
/// </summary>
public sealed class WorkspaceItem : INotifyPropertyChanged
{
    private string _title;
    private string _analysisId;
    private ImageSource? _thumbnail;
    private string _filterMark = "";
    private string? _placeholderIn;
    private bool _inSidebar = true;
    private bool _isVisible = true;
    private bool _isExpanded = true;
    private bool _isFirstAnalysis;
    private bool _hasChildren;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>A row for a mode, titled <paramref name="title"/>, over the engine's card id.</summary>
    public WorkspaceItem(AnalysisMode mode, string title, string id)
    {
        Mode = mode;
        BaseTitle = title;
        _title = title;
        _analysisId = id ?? "";
    }

    public AnalysisMode Mode { get; }

    /// <summary>The card's own name, without the decoration its panel may add.</summary>
    public string BaseTitle { get; set; }

    /// <summary>The name the sidebar shows.</summary>
    public string Title { get => _title; set => Set(ref _title, value); }

    /// <summary>The engine's card id; empty until the card is registered.</summary>
    public string AnalysisId { get => _analysisId; set => _analysisId = value ?? ""; }

    /// <summary>The built view (panel, datasheet or placeholder); null until first shown or after a release.</summary>
    public object? Content { get; set; }

    public ImageSource? Thumbnail { get => _thumbnail; set => Set(ref _thumbnail, value); }

    /// <summary>The glyph marking a card whose rows are filtered; empty when none.</summary>
    public string FilterMark { get => _filterMark; set => Set(ref _filterMark, value ?? ""); }

    /// <summary>The drill-down parent's card id; null for a root card.</summary>
    public string? ParentId { get; set; }

    /// <summary>The view state captured when the panel was released for a rebuild, used once.</summary>
    public PanelViewState? ViewState { get; set; }

    /// <summary>The data changed while this card was not on screen; its panel refreshes when shown.</summary>
    public bool NeedsDataRefresh { get; set; }

    public bool IsDataSheet => Mode.Key == Analyses.Grid.Key;

    /// <summary>The datasheet cannot be renamed, copied, removed or filtered.</summary>
    public bool CanModify => !IsDataSheet;

    /// <summary>The title of the montage this card is a placeholder in; null when it is none.</summary>
    public string? PlaceholderIn
    {
        get => _placeholderIn;
        set { if (Set(ref _placeholderIn, value)) OnPropertyChanged(nameof(IsPlaceholder)); }
    }

    public bool IsPlaceholder => _placeholderIn is not null;

    /// <summary>The engine lists the card in the sidebar (a montage may hold it instead).</summary>
    public bool InSidebar
    {
        get => _inSidebar;
        set { if (Set(ref _inSidebar, value)) OnPropertyChanged(nameof(IsShown)); }
    }

    /// <summary>Not folded away under a collapsed parent.</summary>
    public bool IsVisible
    {
        get => _isVisible;
        set { if (Set(ref _isVisible, value)) OnPropertyChanged(nameof(IsShown)); }
    }

    /// <summary>The row is on screen: listed in the sidebar and not folded away.</summary>
    public bool IsShown => _inSidebar && _isVisible;

    /// <summary>A parent's children are showing.</summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set { if (Set(ref _isExpanded, value)) OnPropertyChanged(nameof(DisclosureGlyph)); }
    }

    /// <summary>Some card names this one as its parent, so the row carries a disclosure glyph.</summary>
    public bool HasChildren { get => _hasChildren; set => Set(ref _hasChildren, value); }

    public string DisclosureGlyph => _isExpanded ? "▾" : "▸";

    /// <summary>The first analysis row, which carries the section heading above it.</summary>
    public bool IsFirstAnalysis { get => _isFirstAnalysis; set => Set(ref _isFirstAnalysis, value); }

    public double TitleFontSize => 13 * StratumTheme.InterfaceScale;
    public double ThumbnailHeight => 96 * StratumTheme.InterfaceScale;

    /// <summary>The interface text size changed: the row's scaled sizes are read again.</summary>
    public void RefreshScaledSizes()
    {
        OnPropertyChanged(nameof(TitleFontSize));
        OnPropertyChanged(nameof(ThumbnailHeight));
    }

    private bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }

    private void OnPropertyChanged(string? name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
