namespace StratumWin.Panels;

using Charts;
using Controls;
using Model;
using Native;

/// <summary>The mosaic panel's construction, control bar and rebuild.</summary>
public sealed partial class MosaicPanel {
    public MosaicPanel(Dataset ds,string analysisId):base(ds){
        _analysisId=analysisId;
        _discrete=ds.DiscreteColumns();
        _gallery=new();
        var cfg=ds.GetMosaic(analysisId)??new MosaicConfig();
        _xName=SavedName(cfg.XCol);
        _yName=SavedName(cfg.YCol);
        _freqName=SavedName(cfg.Frequency);
        RestoreSaved(cfg.GalleryCsv,_gallery);
        _colorMode=cfg.ColorMode;
        _label=cfg.Label;
        _inclMissing=(cfg.Flags&MosaicFlags.IncludeMissing)!=0;
        _showChi=(cfg.Flags&MosaicFlags.ShowChiSquare)!=0;

        BuildBar();
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content=_chartArea;

        _notes=new SingleChartNotes(_chart,_noteOverlay,Ds,_analysisId,IsChartShown,CurrentPlot,OnStyleChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee=true;
        _chart.EnableRowMarking(Ds,_analysisId,Ds.MosaicRowMarker(_analysisId));

        Rebuild();
        _built=true;
    }

    /// <summary>One single-column picker bound to a name field.</summary>
    void AddNamePicker(string label,List<string> pool,Func<string> get,Action<string> set,bool allowNone,
        Func<ISet<string>> excluded){
        var sel=new HashSet<string>();
        if(get().Length>0)sel.Add(get());
        Bar.AddColumnPicker(label,pool,sel,()=>{set(sel.FirstOrDefault()??"");Rebuild();},
            allowNone:allowNone,maxSelections:1,excluded:excluded);
    }

    /// <summary>The X, Y, frequency and gallery pickers, the color and label menus, and the
    /// missing-values and chi-square toggles.</summary>
    void BuildBar(){
        Bar.Clear();
        var discrete=_discrete.ConvertAll(d=>d.Name);
        AddNamePicker("X Axis",discrete,()=>_xName,v=>_xName=v,false,()=>new HashSet<string>{_yName});
        AddNamePicker("Y Axis",discrete,()=>_yName,v=>_yName=v,false,()=>new HashSet<string>{_xName});
        AddNamePicker("Frequency",Ds.FrequencyColumns().ConvertAll(f=>f.Name),()=>_freqName,v=>_freqName=v,true,
            ()=>new HashSet<string>());
        _galleryPicker=Bar.AddColumnPicker("Gallery",discrete,_gallery,Rebuild,
            excluded:()=>new HashSet<string>{_xName,_yName});
        Bar.AddDivider();
        Bar.AddMenuPicker("Color",EngineConstants.PickerLabels(EngineConstants.Picker.MosaicColorMode),_colorMode,SetColorMode);
        Bar.AddMenuPicker("Labels",EngineConstants.PickerLabels(EngineConstants.Picker.MosaicTileLabels),_label,SetLabel);
        Bar.AddToggle("Include Missing",_inclMissing,SetInclMissing);
        Bar.AddToggle("Chi-Square",_showChi,SetShowChi);
    }

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lists gallery cells.</summary>
    void Rebuild(){
        if(!_renderOnly)RebuildRaise();
        int flags=(_inclMissing?MosaicFlags.IncludeMissing:0)|(_showChi?MosaicFlags.ShowChiSquare:0);
        Ds.SetMosaic(_analysisId,ColIndex(_xName),ColIndex(_yName),_colorMode,_label,flags,
            PickCsv(_discrete,_gallery),ColIndex(_freqName));
        _galleryPicker?.Refresh();

        var keys=_gallery.Count>0?Ds.MosaicGalleryKeys(_analysisId):new();
        _galleryActive=keys.Count>0;
        if(_galleryActive){
            _galleryPanelDisplay=keys.ConvertAll(k=>(k.Raw,k.Display));
            _galleryView.ConfigureCell=(i,cell)=>{
                if(i<keys.Count)cell.EnableRowMarking(Ds,_analysisId,
                    Ds.MosaicRowMarker(_analysisId,keys[i].Raw,keys[i].Display,Thumbnails.GalleryCell));
            };
            _galleryView.SetCells(
                keys.ConvertAll<Func<double,double,List<DrawOp>>>(k=>(w,h)=>
                    Ds.MosaicDisplayList(w,h,_analysisId,k.Raw,k.Display,Thumbnails.GalleryCell)??new()),
                Ds.MosaicGalleryLegend(_analysisId),_galleryView.Columns,
                keys.ConvertAll<Func<double,double,double,double,List<TooltipRow>>>(k=>(px,py,w,h)=>
                    Ds.MosaicHitTest(w,h,px,py,_analysisId,k.Raw,k.Display,Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds,_analysisId,Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles:_galleryPanelDisplay);
            _contentHost.Content=_galleryView;
        }else{
            _galleryPanelDisplay=new();
            _chart.Builder=(w,h)=>MosaicDrawOps(w,h)??new();
            _chart.HitTester=MosaicTooltips;
            _contentHost.Content=_chart;
        }
        ComputeInspectorConfig();
        if(_inspectorVisible)ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    void ConfigureInspector(){
        if(_inspector==null)return;
        _inspector.Configure(_galleryPanelDisplay,_galleryView.Columns,_seriesKeysForInspector??new(),
            _mosaicAnnotationKinds,_hasLegendForInspector,Ds.AnalysisAutoTitle(_analysisId),Ds.AxisKinds(_analysisId));
    }

    /// <summary>The plot the notes sit on, from the engine.</summary>
    (double x0,double y0,double w,double h)? CurrentPlot(){
        double w=_chart.ActualWidth,h=_chart.ActualHeight;
        if(w<=0||h<=0)return null;
        return Ds.MosaicPlotRect(w,h,_analysisId) is {} r?(r.X,r.Y,r.W,r.H):null;
    }
}
