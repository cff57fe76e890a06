/*
 * Keeps the bar, dot plot and dumbbell settings in fields (statistic code, series type, order,
 * mark, error bars, orientation, missing toggle) and the column choices in string sets, and every
 * setter stores its value and then calls Rebuild. UpdateControlVisibility decides which pickers
 * appear from the current statistic, the partition set, the dumbbell form and the dot-plot
 * group-by. Drawing, hit testing and zoom geometry are all asked of Ds under _analysisId. The
 * inspector is created the first time it is shown. Its Changed event either re-renders the gallery
 * with _renderOnly set or invalidates the single chart.
 */
namespace StratumWin.Panels;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Controls;
using Model;
using Native;
using Theme;
using Charts;

/// <summary>The bar chart panel (also dot plot and dumbbell): a Statistic chip, a Bar mark menu,
/// a Series picker, an Order menu, an Error Bars menu and a Missing toggle.</summary>
public sealed partial class BarPanel : AnalysisPanel {
    SingleChartNotes _notes;
    readonly List<(string Name,int Ordinal)> _numeric;

    /// <summary>All nominal columns — bar partition / series / categories.</summary>
    List<(string Name,int Ordinal)> _discrete;

    readonly string _analysisId;
    bool _galleryActive;
    bool _built;
    readonly HashSet<string> _params;
    readonly HashSet<string> _partitions;
    readonly HashSet<string> _gallery;
    int _statCode;
    int _seriesType;
    int _sort;
    int _barMark;
    int _errorBars;
    /// <summary>
    /// Toggled from the inspector's display options, and each toggle rebuilds the chart.
    /// </summary>
    bool _horiz;
    readonly bool _isDotPlot;
    readonly HashSet<string> _dotGroupBy;
    bool _lollipop;
    ColumnPickerHandle? _valueMulti;
    ColumnPickerHandle? _valueSingle;
    readonly HashSet<string> _valueSel;
    ColumnPickerHandle? _partitionPicker;
    readonly bool _isDumbbell;
    readonly List<string> _endpoints;
    int _dumbbellForm;
    readonly HashSet<string> _endpointColSet;
    readonly HashSet<string> _valueSet;
    ColumnPickerHandle? _endpointColPicker;
    ColumnPickerHandle? _valuePicker;
    readonly HashSet<string> _rawLabelSet;
    readonly StackPanel _endpointEditor;
    ColumnPickerHandle? _categoriesPicker;
    ColumnPickerHandle? _labelPicker;
    /// <summary>
    /// Together with _confidence, read and written through the statistic chip's getter and setter
    /// pairs.
    /// </summary>
    double _qPercent;
    double _confidence;
    StratumControlBar.LiveChipHandle? _statisticChip;
    ControlBarSummaries _summaries;
    FrameworkElement? _sortDivider;
    List<BarStatInfo> _stats;
    ToggleButton? _seriesPicker;
    ToggleButton? _sortPicker;
    ToggleButton? _errorBarsPicker;
    bool _inclMissing;
    ToggleButton? _inclMissingToggle;
    bool _renderOnly;
    List<InspectorSeriesRow>? _seriesKeysForInspector;
    bool _hasLegendForInspector;
    readonly ChartRoleBinding _roles;

    static readonly List<string> BarAnnotationKinds=new(){"errorBar"};
    static readonly List<string> NoAnnotationKinds=new();

    /// <summary>
    /// The gallery view is returned only while the gallery is active, and the single chart
    /// otherwise.
    /// </summary>
    public override StratumWin.Charts.IChartImageSource Chart=>_galleryActive?_galleryView:_chart;


    public override string AnalysisId=>_analysisId;

    /// <summary>
    /// Depends only on the gallery set being non-empty, not on _galleryActive.
    /// </summary>
    public override bool IsGalleryMode=>_gallery.Count>0;

    /// <summary>
    /// Dumbbells use form index 1 as the long form, where the endpoint-column and value pickers
    /// show and the endpoint list editor hides. A raw statistic swaps the categories picker for the
    /// label picker. The dumbbell branch returns early, so the partition, series and error-bar
    /// rules below never touch dumbbells.
    /// </summary>
    void UpdateControlVisibility(){
        bool hasPartition=_partitions.Count>0;
        var curStat=_stats.Find(IsCurrentStat);
        bool isRaw=curStat?.IsRaw??false;
        if(_isDumbbell){
            bool form2=_dumbbellForm==1;
            SetShown(_endpointEditor,!form2);
            SetShown(_endpointColPicker?.Button,form2);
            SetShown(_valuePicker?.Button,form2);
            SetShown(_categoriesPicker?.Button,!isRaw);
            SetShown(_labelPicker?.Button,isRaw);
            _categoriesPicker?.Refresh();
            _labelPicker?.Refresh();
            _endpointColPicker?.Refresh();
            _valuePicker?.Refresh();
            // Order only matters in the long form or when there are at least two endpoints to
            // compare.
            bool sortShown=form2||_endpoints.Count>1;
            SetShown(_sortPicker,sortShown);
            SetShown(_sortDivider,sortShown);
            return;
        }
        if(_isDotPlot){
            // Reduces to isRaw or a non-empty group-by. For example, a non-raw statistic with no
            // group-by shows the multi-value picker.
            bool isGroupBy=(_dotGroupBy.Count>0&&!isRaw)||isRaw;
            // The single-value selection is reset on every call to the ordinally first parameter,
            // so parameters {"b","a"} select "a".
            _valueSel.Clear();
            var firstNum=_params.OrderBy(n=>n,StringComparer.Ordinal).FirstOrDefault();
            if(firstNum!=null)_valueSel.Add(firstNum);
            SetShown(_valueMulti?.Button,!isGroupBy);
            SetShown(_valueSingle?.Button,isGroupBy);
            _valueMulti?.Refresh();
            _valueSingle?.Refresh();
            SetShown(_categoriesPicker?.Button,!isRaw);
            SetShown(_labelPicker?.Button,isRaw);
            _categoriesPicker?.Refresh();
            _labelPicker?.Refresh();
        }
        // The partition picker shows even when no partition is chosen so that one can be picked.
        // The missing toggle needs an actual partition and, for dot plots, an ungrouped layout.
        bool showPartition=hasPartition&&(!_isDotPlot||!((_dotGroupBy.Count>0&&!isRaw)||isRaw));
        SetShown(_partitionPicker?.Button,!_isDotPlot||!((_dotGroupBy.Count>0&&!isRaw)||isRaw));
        bool showSeriesPicker=hasPartition&&!_isDotPlot;
        SetShown(_seriesPicker,showSeriesPicker);
        SetShown(_inclMissingToggle,showPartition);
        // Order is offered when there is more than one parameter, a partition, or a grouped dot
        // plot.
        bool showOrder=_params.Count>1||hasPartition||(_isDotPlot&&((_dotGroupBy.Count>0&&!isRaw)||isRaw));
        SetShown(_sortPicker,showOrder);
        // A statistic code not found in _stats hides the error-bars menu.
        SetShown(_errorBarsPicker,_stats.Find(s=>s.Code==_statCode)?.SupportsErrorBars??false);
    }

    /// <summary>
    /// Dumbbells and dot plots get the shorter "Horizontal" label, and the Lollipop option exists
    /// only for dot plots.
    /// </summary>
    protected override Action<StackPanel>? InspectorDisplayOptions=>host=>{
        host.Children.Add(StratumControlBar.ChipCheck(_isDumbbell||_isDotPlot?"Horizontal":"Horizontal Bars",_horiz,
            on=>{_horiz=on;Rebuild();}));
        if(_isDotPlot)host.Children.Add(StratumControlBar.ChipCheck("Lollipop",_lollipop,
            on=>{_lollipop=on;Rebuild();}));
    };

    /// <summary>
    /// For dumbbells the endpoint rows are rebuilt first so that they match the reloaded
    /// _endpoints.
    /// </summary>
    protected override void ReloadContent(){ if(_isDumbbell)RefreshEndpointEditor(); Rebuild(); }

    /// <summary>Populate the endpoints list editor (form 1).</summary>
    void RefreshEndpointEditor(){
        // Rebuilt from scratch in this order: header, one row per endpoint, then the add row last.
        _endpointEditor.Children.Clear();
        var header=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,0,0,2)};
        header.Children.Add(new TextBlock{Text=Loc.T("Endpoint"),Width=180,FontSize=StratumTheme.CaptionSize,Foreground=SystemColors.GrayTextBrush,VerticalAlignment=VerticalAlignment.Center});
        _endpointEditor.Children.Add(header);
        for(int i=0;i<_endpoints.Count;i++)_endpointEditor.Children.Add(BuildEndpointRow(i));
        _endpointEditor.Children.Add(BuildEndpointAddRow());
    }

    /// <summary>Rebuild endpoints UI and chart. Defers while a native hover is live.</summary>
    void RebuildEndpointEditor()=>DeferWhileLive(()=>{RefreshEndpointEditor();Rebuild();});

    FrameworkElement BuildEndpointRow(int i){
        var row=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,1,0,1)};
        row.Children.Add(new TextBlock{Text=_endpoints[i],Width=180,Margin=new Thickness(0,0,2,0),TextTrimming=TextTrimming.CharacterEllipsis,ToolTip=_endpoints[i],VerticalAlignment=VerticalAlignment.Center,FontSize=StratumTheme.BodySize});
        // With a single endpoint the button is disabled and Hidden, which keeps its layout space.
        // At least one endpoint therefore always remains.
        var rm=new Button{Content="✕",Width=22,Margin=new Thickness(4,0,0,0),FontSize=StratumTheme.BodySize,ToolTip=Loc.T("Remove"),IsEnabled=_endpoints.Count>1,
            Visibility=_endpoints.Count>1?Visibility.Visible:Visibility.Hidden};
        // The index i is captured when the row is built. Every removal rebuilds all rows, so the
        // indices stay current, and the count is checked again on click.
        rm.Click+=(_,_)=>{if(_endpoints.Count>1){_endpoints.RemoveAt(i);RebuildEndpointEditor();}};
        row.Children.Add(rm);
        return row;
    }

    /// <summary>Form 1: append one more numeric column to <see cref="_endpoints"/>.</summary>
    FrameworkElement BuildEndpointAddRow()=>Bar.AppendColumnPicker("Add Endpoint","Add Endpoint",
        ()=>_numeric.FindAll(IsEndpointCandidate).ConvertAll(c=>c.Name),
        col=>{_endpoints.Add(col);RebuildEndpointEditor();});

    bool DumbbellLongForm=>_isDumbbell&&_dumbbellForm==1;

    /// <summary>
    /// Bar and dot charts need a parameter, and dumbbell form 1 needs an endpoint. The long form
    /// needs both an endpoint column and a value column.
    /// </summary>
    bool HaveCols{
        get{
            if(!_isDumbbell)return _params.Count>0;
            if(!DumbbellLongForm)return _endpoints.Count>0;
            return _endpointColSet.Count>0&&_valueSet.Count>0;
        }
    }

    /// <summary>
    /// Caches the series rows and legend flag that Ds reports for this analysis, for the inspector
    /// to use.
    /// </summary>
    void ComputeInspectorConfig(string partCsv){
        _seriesKeysForInspector=SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector=Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible=>_inspectorVisible;


    public override void SetInspectorVisible(bool on)=>ToggleInspector(on);

    /// <summary>
    /// Does nothing if the state is unchanged. The inspector is created once, inserted at index 0
    /// and docked right. Hiding collapses it instead of removing it, so a later show reuses it and
    /// its event handlers.
    /// </summary>
    void ToggleInspector(bool on){
        if(_inspectorVisible==on)return;
        _inspectorVisible=on;
        if(on){
            if(_inspector==null){
                _inspector=new ChartInspectorPanel(Ds,_analysisId){DisplayOptions=InspectorDisplayOptions};
                _inspector.CloseRequested+=()=>SetInspectorVisible(false);
                _inspector.Changed+=OnInspectorChanged;
                _inspector.ScopeChanged+=UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector,Dock.Right);
                _chartArea.Children.Insert(0,_inspector);
            }
            _inspector.Visibility=Visibility.Visible;
            ConfigureInspector();
        }else if(_inspector!=null){_inspector.Visibility=Visibility.Collapsed;UpdateGalleryFocusRing();}
        RaiseInspectorVisibility(on);
    }

    void OnInspectorChanged(){
        // The finally block resets _renderOnly even if Rebuild throws. Changed is raised only once
        // the panel is built.
        if(_galleryActive){_renderOnly=true;try{Rebuild();}finally{_renderOnly=false;}if(_built)RaiseChanged();return;}
        _chart.InvalidateVisual();
        if(_built)RaiseChanged();
    }

    /// <summary>The right-click menu for the whole chart: Copy / Save As… (the card actions) plus
    /// the Notes submenu.</summary>
    ContextMenu BuildChartContextMenu(){
        var menu=new ContextMenu();
        CardMenu.AddCardActions(menu,this);
        menu.Items.Add(new Separator());
        _notes.AttachTo(menu);
        return menu;
    }

    static double Clamp01(double v)=>Math.Clamp(v,0.0,1.0);

    void RefreshInspectorStyle(){
        if(_inspectorVisible)_inspector?.Refresh();
    }

    bool IsCurrentStat(BarStatInfo s)=>s.Code==_statCode;

    /// <summary>
    /// Each setter passed to the chip stores its value and rebuilds the chart.
    /// </summary>
    StratumControlBar.LiveChipHandle BuildStatisticChip()=>Bar.AddStatisticChip(
        ()=>_summaries.Get("statistic"),_stats,
        ()=>_statCode,c=>{_statCode=c;Rebuild();},
        ()=>_qPercent,v=>{_qPercent=v;Rebuild();},
        ()=>_confidence,v=>{_confidence=v;Rebuild();});

    void SetDumbbellForm(int i){_dumbbellForm=i;Rebuild();}

    /// <summary>
    /// Returns a copy, so callers cannot change _gallery.
    /// </summary>
    ISet<string> GallerySelection()=>new HashSet<string>(_gallery);

    ISet<string> DotGroupBySelection()=>new HashSet<string>(_dotGroupBy);

    void SetSort(int i){_sort=i;Rebuild();}

    void SetBarMark(int i){_barMark=i;Rebuild();}

    /// <summary>
    /// Reads the same "parameters" role exclusions as ParameterExclusions.
    /// </summary>
    ISet<string> ValueExclusions()=>_roles.Excluded("parameters");

    /// <summary>
    /// Replaces the parameter set with the value selection instead of merging the two.
    /// </summary>
    void ApplyValueSelection(){
        _params.Clear();
        _params.UnionWith(_valueSel);
        Rebuild();
    }

    ISet<string> CategoryExclusions()=>_roles.Excluded("categories");

    ISet<string> ParameterExclusions()=>_roles.Excluded("parameters");

    ISet<string> PartitionExclusions()=>_roles.Excluded("partition");

    ISet<string> GalleryExclusions()=>_roles.Excluded("gallery");

    void SetSeriesType(int i){_seriesType=i;Rebuild();}

    /// <summary>
    /// Writes the same _sort field as SetSort, and SetMark below writes the same _barMark as
    /// SetBarMark.
    /// </summary>
    void SetOrder(int i){_sort=i;Rebuild();}

    void SetInclMissing(bool on){_inclMissing=on;Rebuild();}

    void SetMark(int i){_barMark=i;Rebuild();}

    void SetErrorBars(int i){_errorBars=i;Rebuild();}

    /// <summary>
    /// True only when the content host is showing the single chart and not the gallery.
    /// </summary>
    bool IsChartShown()=>ReferenceEquals(_contentHost.Content,_chart);

    void OnStyleChanged(){
        if(_built)RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Null controls are ignored. Collapsed also removes the control from layout.
    /// </summary>
    internal static void SetShown(FrameworkElement? c,bool show){
        if(c!=null)c.Visibility=show?Visibility.Visible:Visibility.Collapsed;
    }

    /// <summary>
    /// Passes empty strings and 0 for the trailing arguments. The hit test and zoom geometry use
    /// the same analysis id and size, so they match this drawing.
    /// </summary>
    List<DrawOp> BarDrawOps(double w,double h)=>Ds.BarDisplayList(w,h,_analysisId,"","",0);

    List<TooltipRow> BarTooltips(double px,double py,double w,double h)=>Ds.BarHitTest(w,h,px,py,_analysisId,"","",0);

    string ZoomGeometry(double w,double h)=>Ds.BarZoomGeometry(_analysisId,w,h);
}
