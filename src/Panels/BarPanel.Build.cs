/*
 * Builds the bar panel for three chart forms: the bar chart, the dot plot and the dumbbell. The
 * constructor restores the saved configuration into the selection sets, builds the control bar,
 * layers the plot area, and wires notes, marking and zoom. It then calls Rebuild once. Each picker
 * change calls Rebuild or a setter; Rebuild writes every option back to the engine, re-reads the
 * summaries, and shows either one chart or a gallery with one cell per key the engine returns. The
 * selection sets are shared by the pickers, the role binding and Rebuild, so they must be filled
 * before BuildBar runs.
 */
namespace StratumWin.Panels;

using System.Windows.Controls;
using Charts;
using Controls;
using Model;
using Native;

/// <summary>The bar panel's construction, control bar and rebuild, for the bar chart, the dot
/// plot and the dumbbell.</summary>
public sealed partial class BarPanel {
    /// <summary>
    /// When both dot and dumbbell are true, the dumbbell form wins, because BuildBar tests it first
    /// and the role binding names it first.
    /// </summary>
    public BarPanel(Dataset ds,string analysisId,bool dot=false,bool dumbbell=false):base(ds){
        _analysisId=analysisId;
        _isDotPlot=dot;
        _isDumbbell=dumbbell;
        _numeric=ds.NumericColumns();
        _discrete=ds.DiscreteColumns();
        _params=new();_partitions=new();_gallery=new();_dotGroupBy=new();_valueSel=new();
        _endpoints=new();_endpointColSet=new();_valueSet=new();_rawLabelSet=new();
        _endpointEditor=new StackPanel{Margin=new System.Windows.Thickness(8,4,8,2)};
        _stats=ds.BarStats(analysisId);
        _summaries=new ControlBarSummaries(null);

        // A missing saved configuration falls back to a default BarConfig, so every restore below
        // also runs on a first open.
        var cfg=ds.GetBar(analysisId)??new BarConfig();
        _statCode=cfg.StatCode;
        _qPercent=cfg.QPercent;
        _confidence=cfg.ConfidencePercent;
        RestoreSaved(cfg.ParamsCsv,_params);
        RestoreSaved(cfg.PartitionsCsv,_partitions);
        RestoreSaved(cfg.GalleryCsv,_gallery);
        RestoreSaved(cfg.DotGroupByCsv,_dotGroupBy);
        _endpoints.AddRange(SavedNameList(cfg.DumbbellEndpointsCsv));
        // Each single-choice selection is added only when its saved name is non-empty, so an unset
        // column leaves its set empty instead of holding an empty name.
        if(SavedName(cfg.DumbbellEndpointColIdx) is {Length:>0} endpointCol)_endpointColSet.Add(endpointCol);
        if(SavedName(cfg.DumbbellValueIdx) is {Length:>0} value)_valueSet.Add(value);
        if(SavedName(cfg.RawLabelIdx) is {Length:>0} label)_rawLabelSet.Add(label);
        _seriesType=cfg.SeriesType;
        _sort=cfg.Sort;
        _barMark=cfg.BarMark;
        _errorBars=cfg.ErrorBars;
        _dumbbellForm=cfg.DumbbellInputForm;
        _lollipop=cfg.DotLollipop;
        // Flags is a bit set, and each option is read by masking its own bit. For example,
        // Horizontal set with IncludeMissing clear gives _horiz true and _inclMissing false.
        _horiz=(cfg.Flags&BarFlags.Horizontal)!=0;
        _inclMissing=(cfg.Flags&BarFlags.IncludeMissing)!=0;
        // The Categories role points at _dotGroupBy for the dot plot and at _partitions otherwise,
        // which matches the set the Categories picker edits in each form.
        _roles=new ChartRoleBinding(dumbbell?"dumbbell":dot?"dotPlot":"barChart")
            .With(ChartRole.Parameters,_params).With(ChartRole.Partition,_partitions).With(ChartRole.Gallery,_gallery)
            .With(ChartRole.Categories,dot?_dotGroupBy:_partitions);

        BuildBar();
        // The dumbbell's endpoints editor docks above the chart area, as the slopegraph's stages do.
        if(_isDumbbell&&Content is DockPanel panel){
            DockPanel.SetDock(_endpointEditor,Dock.Top);
            // Inserting at index 0 puts the editor ahead of the other children, so with Dock.Top
            // it takes the top edge first. When Content is not a DockPanel, the editor is not
            // added.
            panel.Children.Insert(0,_endpointEditor);
        }
        // Children added later draw on top, so the note overlay sits above both the chart content
        // and the gallery focus ring.
        _plotGrid.Children.Add(_contentHost);
        _plotGrid.Children.Add(_galleryRing);
        _plotGrid.Children.Add(_noteOverlay);
        _chartArea.Children.Add(_plotGrid);
        Host.Content=_chartArea;

        // The notes need the chart and overlay created above, and they get the plot through a
        // delegate each time instead of holding one fixed plot.
        _notes=new SingleChartNotes(_chart,_noteOverlay,Ds,_analysisId,IsChartShown,
            ()=>ChartPanelParts.PlotOf(_chart),OnStyleChanged);
        AttachChartContextMenu(BuildChartContextMenu());
        _chart.EnableMarquee=true;
        _chart.EnableRowMarking(Ds,_analysisId,Ds.BarRowMarker(_analysisId));
        _chart.EnableZoom(Ds,_analysisId,ZoomGeometry,_chart.InvalidateVisual);

        // The endpoint editor is filled before the first Rebuild, so it shows the restored
        // endpoints from the start.
        if(_isDumbbell)RefreshEndpointEditor();
        Rebuild();
        // _built is set only after the first Rebuild has completed.
        _built=true;
    }

    /// <summary>The statistic chip, the layout's value and category pickers, the gallery, and
    /// the mark, series, order, error-bar and missing controls.</summary>
    void BuildBar(){
        // Clearing first lets BuildBar run again without doubling the controls.
        Bar.Clear();
        var numeric=_numeric.ConvertAll(n=>n.Name);
        var discrete=_discrete.ConvertAll(d=>d.Name);
        _statisticChip=BuildStatisticChip();
        // The dumbbell form returns early, so it never gets the mark, series, error-bar or missing
        // controls. Its Order picker uses SetSort with the dumbbell sort labels, not SetOrder.
        if(_isDumbbell){
            Bar.AddMenuPicker("Input",EngineConstants.PickerLabels(EngineConstants.Picker.DumbbellInputForm),_dumbbellForm,
                SetDumbbellForm);
            // Endpoint Column and Value each hold exactly one column, with no none choice and at
            // most one selection.
            _endpointColPicker=Bar.AddColumnPicker("Endpoint Column",discrete,_endpointColSet,Rebuild,allowNone:false,
                maxSelections:1);
            _valuePicker=Bar.AddColumnPicker("Value",numeric,_valueSet,Rebuild,allowNone:false,maxSelections:1);
            _categoriesPicker=Bar.AddColumnPicker("Categories",discrete,_partitions,Rebuild,excluded:CategoryExclusions);
            _labelPicker=Bar.AddColumnPicker("Label",Ds.ColumnNames,_rawLabelSet,Rebuild,maxSelections:1);
            Bar.AddColumnPicker("Gallery",discrete,_gallery,Rebuild,excluded:GalleryExclusions);
            _sortDivider=Bar.AddDivider();
            _sortPicker=Bar.AddMenuPicker("Order",EngineConstants.PickerLabels(EngineConstants.Picker.DumbbellSortOrder),
                _sort,SetSort);
            UpdateControlVisibility();
            return;
        }
        if(_isDotPlot){
            // The dot plot gets both a multi-column Values picker bound to _params and a single
            // Value picker bound to _valueSel, over the same numeric columns.
            _valueMulti=Bar.AddColumnPicker("Values",numeric,_params,Rebuild,allowNone:false,excluded:ValueExclusions);
            _valueSingle=Bar.AddColumnPicker("Value",numeric,_valueSel,ApplyValueSelection,allowNone:false,
                maxSelections:1,excluded:ValueExclusions);
            // In the dot plot, Categories excludes the gallery selection and Gallery excludes the
            // group-by selection, so one column cannot drive both.
            _categoriesPicker=Bar.AddColumnPicker("Categories",discrete,_dotGroupBy,Rebuild,excluded:GallerySelection);
            _labelPicker=Bar.AddColumnPicker("Label",Ds.ColumnNames,_rawLabelSet,Rebuild,maxSelections:1);
        }
        else Bar.AddColumnPicker("Parameters",numeric,_params,Rebuild,allowNone:false,excluded:ParameterExclusions);
        _partitionPicker=Bar.AddColumnPicker("Partition",discrete,_partitions,Rebuild,excluded:PartitionExclusions);
        Bar.AddColumnPicker("Gallery",discrete,_gallery,Rebuild,
            excluded:_isDotPlot?DotGroupBySelection:GalleryExclusions);
        Bar.AddDivider();
        Bar.AddMenuPicker(_isDotPlot?"Dot":"Bar",EngineConstants.PickerLabels(_isDotPlot
            ?EngineConstants.Picker.DotPlotValueLabels:EngineConstants.Picker.BarValueLabels),_barMark,SetMark);
        // The Series picker is built only for the bar chart, so _seriesPicker is not assigned for
        // the dot plot.
        if(!_isDotPlot)_seriesPicker=Bar.AddMenuPicker("Series",
            EngineConstants.PickerLabels(EngineConstants.Picker.BarSeriesLayout),_seriesType,SetSeriesType);
        _sortPicker=Bar.AddMenuPicker("Order",EngineConstants.PickerLabels(EngineConstants.Picker.BarSortOrder),_sort,SetOrder);
        _errorBarsPicker=Bar.AddMenuPicker("Error Bars",EngineConstants.PickerLabels(EngineConstants.Picker.BarErrorBars),
            _errorBars,SetErrorBars);
        _inclMissingToggle=Bar.AddToggleButton("Include Missing",_inclMissing,SetInclMissing);
        UpdateControlVisibility();
    }

    /// <summary>A numeric column the endpoints list can still take.</summary>
    bool IsEndpointCandidate((string Name,int Ordinal) column)=>!_endpoints.Contains(column.Name);

    /// <summary>Writes the options to the engine and shows the chart, or the gallery when the
    /// engine lists gallery cells.</summary>
    void Rebuild(){
        // With _renderOnly set, RebuildRaise is skipped, but the options are still written and the
        // chart is still redrawn.
        if(!_renderOnly)RebuildRaise();
        string partCsv=PickCsv(_discrete,_partitions);
        // The options are packed back into the same bit set that the constructor decoded.
        int flags=(_horiz?BarFlags.Horizontal:0)|(_inclMissing?BarFlags.IncludeMissing:0);
        // The first label name is turned into an index, or an empty name is used when the set is
        // empty. SetDot and SetDumbbell both use this index.
        int rawLabel=PickIndex(_rawLabelSet.FirstOrDefault()??"");
        // SetBar runs for every form, and SetDot and SetDumbbell add the form-specific settings
        // after it.
        Ds.SetBar(_analysisId,_statCode,_seriesType,_sort,flags,_barMark,_errorBars,_qPercent,_confidence,
            PickCsv(_numeric,_params),partCsv,PickCsv(_discrete,_gallery));
        if(_isDotPlot)Ds.SetDot(_analysisId,_lollipop,PickCsv(_discrete,_dotGroupBy),rawLabel);
        // Endpoints go through PickCsvOrdered, which keeps the list's order, while the other
        // selections come from sets.
        if(_isDumbbell)Ds.SetDumbbell(_analysisId,PickCsvOrdered(_endpoints),rawLabel,_dumbbellForm,
            PickIndex(_endpointColSet.FirstOrDefault()??""),PickIndex(_valueSet.FirstOrDefault()??""));
        // The summaries are re-read after the writes, so the statistic chip and control visibility
        // reflect the options just sent.
        _summaries=Ds.GetControlBarSummaries(_analysisId);
        _statisticChip?.RefreshSummary();
        UpdateControlVisibility();

        // Gallery keys are requested only when the needed columns exist and a gallery column is
        // picked. An empty result gives the single chart, so a picked gallery column with no
        // engine keys still shows one chart.
        var keys=HaveCols&&_gallery.Count>0?Ds.BarGalleryKeys(_analysisId):new();
        _galleryActive=keys.Count>0;
        if(_galleryActive){
            _galleryPanelDisplay=keys.ConvertAll(k=>(k.Raw,k.Display));
            _galleryView.ConfigureCell=(i,cell)=>{
                // The bound check stops a cell index beyond the key list from reading past its
                // end.
                if(i<keys.Count)cell.EnableRowMarking(Ds,_analysisId,
                    Ds.BarRowMarker(_analysisId,keys[i].Raw,keys[i].Display,Thumbnails.GalleryCell));
            };
            // Each cell's draw and hit-test delegates capture their own key, so cell i always uses
            // keys[i]'s raw and display values. A null display list becomes an empty one.
            _galleryView.SetCells(
                keys.ConvertAll<Func<double,double,List<DrawOp>>>(k=>(w,h)=>
                    Ds.BarDisplayList(w,h,_analysisId,k.Raw,k.Display,Thumbnails.GalleryCell)??new()),
                Ds.BarGalleryLegend(_analysisId),_galleryView.Columns,
                keys.ConvertAll<Func<double,double,double,double,List<TooltipRow>>>(k=>(px,py,w,h)=>
                    Ds.BarHitTest(w,h,px,py,_analysisId,k.Raw,k.Display,Thumbnails.GalleryCell)),
                GalleryComposer.ReadChrome(Ds,_analysisId,Preferences.Load().GalleryTitleFontSize).Heading,
                cellTitles:_galleryPanelDisplay);
            _contentHost.Content=_galleryView;
        }else{
            _galleryPanelDisplay=new();
            // Without the columns the layout needs, the chart shows its empty state.
            bool haveCols=HaveCols;
            _chart.Builder=(w,h)=>haveCols?BarDrawOps(w,h)??new():new();
            _chart.HitTester=(px,py,w,h)=>haveCols?BarTooltips(px,py,w,h):new();
            _contentHost.Content=_chart;
        }
        // The inspector configuration is computed on every rebuild, but it is pushed to the
        // inspector only while the inspector is visible.
        ComputeInspectorConfig(partCsv);
        if(_inspectorVisible)ConfigureInspector();
        UpdateGalleryFocusRing();
        ContentSettled();
    }

    void ConfigureInspector(){
        if(_inspector==null)return;
        // Error-bar annotations are offered only outside the dumbbell, and only when the current
        // statistic is found and supports error bars. A statistic that is not found counts as no
        // support.
        bool errorBars=!_isDumbbell&&(_stats.Find(IsCurrentStat)?.SupportsErrorBars??false);
        _inspector.Configure(_galleryPanelDisplay,_galleryView.Columns,_seriesKeysForInspector??new(),
            errorBars?BarAnnotationKinds:NoAnnotationKinds,_hasLegendForInspector,Ds.AnalysisAutoTitle(_analysisId),
            Ds.AxisKinds(_analysisId),drawsValueLabels:true);
    }
}
