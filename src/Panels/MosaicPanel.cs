/*
 * Keeps the mosaic's x, y and frequency column names, the gallery selection and the display
 * settings as fields, and every setter stores its value and then calls Rebuild. Drawing and hit
 * testing are asked of Ds under _analysisId. The inspector is created the first time it is shown
 * and feeds changes back through OnInspectorChanged.
 */
namespace StratumWin.Panels;

using System.Windows;
using System.Windows.Controls;
using Controls;
using Native;
using Theme;
using Charts;

public sealed partial class MosaicPanel : AnalysisPanel {
    SingleChartNotes _notes;
    /// <summary>
    /// Delegates to PickIndex.
    /// </summary>
    int ColIndex(string name)=>PickIndex(name);

    List<(string Name,int Ordinal)> _discrete=new();

    readonly string _analysisId;
    bool _galleryActive;
    bool _built;

    /// <summary>
    /// Column names start empty until a column is picked.
    /// </summary>
    string _xName="";
    string _yName="";

    string _freqName="";

    readonly HashSet<string> _gallery;

    int _colorMode;
    int _label;
    bool _inclMissing,_showChi;
    StratumWin.Controls.ColumnPickerHandle? _galleryPicker;
    bool _renderOnly;
    List<InspectorSeriesRow>? _seriesKeysForInspector;
    bool _hasLegendForInspector;

    static readonly List<string> _mosaicAnnotationKinds=new();

    public override StratumWin.Charts.IChartImageSource Chart=>_galleryActive?_galleryView:_chart;


    public override string AnalysisId=>_analysisId;

    /// <summary>
    /// Depends only on the gallery set being non-empty, not on _galleryActive.
    /// </summary>
    public override bool IsGalleryMode=>_gallery.Count>0;

    protected override void ReloadContent()=>Rebuild();

    /// <summary>Chart context menu — Copy / Save As… (the card actions) + Notes submenu.</summary>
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

    void ComputeInspectorConfig(){
        _seriesKeysForInspector=SeriesRows(Ds.SeriesTabRows(_analysisId));
        _hasLegendForInspector=Ds.LegendTabShows(_analysisId);
    }

    public override bool InspectorVisible=>_inspectorVisible;


    public override void SetInspectorVisible(bool on)=>ToggleInspector(on);

    /// <summary>
    /// Does nothing if the state is unchanged. The inspector is built once and docked right. Hiding
    /// collapses it, so later shows reuse it.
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
        // Gallery mode re-renders with _renderOnly set, and finally resets it even on failure. The
        // single chart is only invalidated.
        if(_galleryActive){_renderOnly=true;try{Rebuild();}finally{_renderOnly=false;}if(_built)RaiseChanged();return;}
        _chart.InvalidateVisual();
        if(_built)RaiseChanged();
    }

    void SetColorMode(int i){_colorMode=i;Rebuild();}

    void SetLabel(int i){_label=i;Rebuild();}

    void SetInclMissing(bool on){_inclMissing=on;Rebuild();}

    void SetShowChi(bool on){_showChi=on;Rebuild();}

    /// <summary>
    /// True only when the single chart, not the gallery, fills the content host.
    /// </summary>
    bool IsChartShown()=>ReferenceEquals(_contentHost.Content,_chart);

    void OnStyleChanged(){
        if(_built)RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Drawing and hit testing pass the same size, analysis id and fixed trailing arguments, so
    /// tooltips line up with the drawn tiles.
    /// </summary>
    List<DrawOp> MosaicDrawOps(double w,double h)=>Ds.MosaicDisplayList(w,h,_analysisId,"","",0);

    List<TooltipRow> MosaicTooltips(double px,double py,double w,double h)=>Ds.MosaicHitTest(w,h,px,py,_analysisId,"","",0);
}
