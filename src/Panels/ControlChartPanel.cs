/*
 * The panel keeps every control-chart setting in its own fields: column indices by role, the
 * limits source and phase mode, the rule mask, the moving-range settings and the CUSUM/EWMA
 * parameters. Each control-bar edit writes one field and then calls Rebuild. The limits source and
 * the phase mode are two fields that the UI shows as one four-way choice, translated by
 * CurrentLimitsChoice and ApplyLimitsChoice. Drawing, hit tests, exclusions and phase values all
 * come from Ds calls keyed by _analysisId. The inspector is created on first show and docked on
 * the right of the chart area; its edits either re-render the gallery or only repaint the single
 * chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Charts;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using WpfColor = System.Windows.Media.Color;
using WpfColors = System.Windows.Media.Colors;

namespace StratumWin.Panels;

// A control-chart analysis panel: the I-MR, Xbar, p/np, c/u and
// CUSUM/EWMA charts with their limits, rules and moving-range controls,
// an optional gallery, the chart context menu and the style inspector.
public sealed partial class ControlChartPanel : AnalysisPanel
{
    /// <summary>
    /// BuildChartContextMenu calls AttachTo on this, so it must be assigned before the menu is
    /// built.
    /// </summary>
    private StratumWin.Panels.SingleChartNotes _notes;
    /// <summary>
    /// Fixed at construction; it picks the empty-state message, which limits rows appear and their
    /// labels.
    /// </summary>
    private readonly Kind _kind;
    private readonly string _modeKey;

    /// <summary>
    /// Every Ds call uses this key. An empty id makes IsGalleryMode false and PhaseValues empty
    /// without asking Ds.
    /// </summary>
    private readonly string _analysisId;
    /// <summary>
    /// Decides whether Chart exposes the gallery view or the single chart. It also decides whether
    /// an inspector edit re-renders the gallery or only repaints.
    /// </summary>
    private bool _galleryActive;
    /// <summary>
    /// RaiseChanged is only called while this is true, both after a rebuild and after an inspector
    /// edit.
    /// </summary>
    private bool _built;

    // Column pools by role.
    private readonly List<(string name, int index)> _numeric = new();
    private readonly List<(string name, int index)> _discrete = new();
    private readonly List<(string name, int index)> _subgroup = new();
    private readonly List<(string name, int index)> _axis = new();

    /// <summary>
    /// Column indices use -1 for "no column"; AddColumnRole stores whatever PickIndex returns for
    /// the picked name.
    /// </summary>
    private int _valueCol = -1;
    private int _subgroupCol = -1;
    /// <summary>
    /// Both the SampleSizeColumn and AttributeSampleSizeColumn accessor pairs read and write this
    /// one field.
    /// </summary>
    private int _sampleSizeCol = -1;
    private int _orderCol = -1;
    /// <summary>
    /// Only matters when there is no subgroup column; the subgroup-size stepper is shown only in
    /// that case.
    /// </summary>
    private int _subgroupSize = 5;
    private int _dispersionMode;
    /// <summary>
    /// Read together with _phaseMode by CurrentLimitsChoice; BuildLimitsRows shows custom fields
    /// only when this equals 1.
    /// </summary>
    private int _limitsSource;         // 0 estimated, 1 custom
    /// <summary>
    /// Rule n is enabled when bit n-1 is set, so rule 3 is the bit with value 4.
    /// </summary>
    private int _rulesMask;
    /// <summary>
    /// Written by SetAttributeMode and SetCountMode; it also decides whether the units picker is
    /// visible.
    /// </summary>
    private bool _attrNormalize;       // u/c normalization toggle
    private bool _cusumFIR;            // CUSUM fast initial response
    private bool _showZones;           // zone bands
    private double _customCenter;
    private double _customSigma;
    private double _cusumK = 0.5;
    private double _cusumH = 5.0;
    private double _ewmaLambda = 0.2;
    private double _ewmaL = 3.0;
    private double _kSigma = 3.0;
    private int _phaseCol = -1;        // phase/group column; -1 = None
    /// <summary>
    /// Only read when _phaseCol is not negative; without a phase column the limits choice is always
    /// Estimate or Custom.
    /// </summary>
    private int _phaseMode;            // 0 baseline phase, 1 each phase, 2 estimated
    private string _baselinePhase = ""; // resolved to the first value if absent
    private int _mrSpan = 2;           // moving-range companion span
    private int _mrMethod;             // core ("movingRangeMethod") index
    private bool _laney;               // c/u chart prefers the Laney flavor
    private string _ruleRunLengths = "{}"; // per-rule run lengths
    private readonly HashSet<string> _gallery = new();

    /// <summary>
    /// Both controls are shown or hidden by UpdateControlVisibility; Show ignores null, so either
    /// may be unset.
    /// </summary>
    private FrameworkElement _subgroupSizeStepper;
    private FrameworkElement _unitsPicker;
    /// <summary>
    /// True only during the Rebuild that OnInspectorChanged runs in gallery mode; a finally block
    /// clears it.
    /// </summary>
    private bool _renderOnly;
    /// <summary>
    /// Captured when the context menu opens and reused by the exclude click, so the toggle targets
    /// the point that was right-clicked, not where the mouse is at click time.
    /// </summary>
    private Point _menuPoint;
    private List<InspectorSeriesRow> _seriesKeysForInspector;
    private List<string> _panelTitlesForInspector;
    private readonly ChartRoleBinding _roles;
    private StratumControlBar.LiveChipHandle _limitsChip;
    private StratumControlBar.LiveChipHandle _rulesChip;
    private StratumControlBar.LiveChipHandle _movingRangeChip;
    private ControlBarSummaries _summaries;

    /// <summary>
    /// Used as the upper bound of numeric fields, which in effect leaves them without a maximum.
    /// </summary>
    private const double AnyValue = double.MaxValue;

    /// <summary>
    /// These choice codes differ from the stored fields: Custom is 3 here but 1 in _limitsSource.
    /// </summary>
    private const int LimitsEstimated = 0;
    private const int LimitsBaselinePhase = 1;
    private const int LimitsEachPhase = 2;
    private const int LimitsCustom = 3;

    public override IChartImageSource Chart => _galleryActive ? _galleryView : _chart;
    public override string AnalysisId => _analysisId;
    /// <summary>
    /// An empty analysis id short-circuits to false before Ds is asked.
    /// </summary>
    public override bool IsGalleryMode => _analysisId.Length > 0 && Ds.ControlChartIsGallery(_analysisId);

    /// <summary>
    /// CUSUM and EWMA share the "Target" wording, the "Target+σ" custom option and the center/sigma
    /// rows.
    /// </summary>
    private bool IsSmallShift => _kind == Kind.Cusum || _kind == Kind.Ewma;

    // One searchable single-column role picker; a pick stores the
    // column index and rebuilds.
    private FrameworkElement AddColumnRole(string label, List<(string name, int index)> pool,
        Func<int> get, Action<int> set, bool required = false)
    {
        // The picker fills this set in place. It is seeded with the saved name of the current
        // index, and the commit callback reads its first entry. That entry is null when the
        // selection is cleared, and it is passed to PickIndex as is.
        var selection = new HashSet<string>();
        var saved = SavedName(get());
        if (!string.IsNullOrEmpty(saved)) selection.Add(saved);
        // The required flag drives allowNone and requireSelection together, and maxSelections 1
        // keeps it a single-column role.
        return Bar.AddColumnPicker(
            label,
            pool.ConvertAll(p => p.name),
            selection,
            () =>
            {
                var name = selection.FirstOrDefault();
                set(PickIndex(name));
                Rebuild();
            },
            allowNone: !required,
            maxSelections: 1,
            requireSelection: required).Button;
    }

    // The Limits rows: the limits source choice, the baseline phase,
    // the custom values and the chart kind's own parameters.
    private void BuildLimitsRows(StackPanel list)
    {
        // I-MR, Xbar, CUSUM and EWMA get center and sigma fields; p/np and c/u charts get only a
        // center field.
        var usesSigmaRows = _kind == Kind.Imr || _kind == Kind.Xbar || IsSmallShift;
        // The baseline-phase and each-phase options need a phase column; without one only Estimate
        // and Custom are offered.
        var values = _phaseCol >= 0
            ? new List<int> { LimitsEstimated, LimitsBaselinePhase, LimitsEachPhase, LimitsCustom }
            : new List<int> { LimitsEstimated, LimitsCustom };
        // IndexOf yields -1 when the current choice is not in the list, and Math.Max turns that
        // into row 0 (Estimate).
        var choice = Math.Max(0, values.IndexOf(CurrentLimitsChoice()));
        StratumControlBar.ChipChoiceRows(list,
            IsSmallShift ? "Target" : "Based on",
            values.ConvertAll(v => v switch
            {
                LimitsBaselinePhase => Loc.T("Baseline phase"),
                LimitsEachPhase => Loc.T("Each phase"),
                LimitsCustom => IsSmallShift ? Loc.T("Target+σ") : Loc.T("Custom"),
                _ => Loc.T("Estimate"),
            }),
            choice, i =>
            {
                // The fields are written first, then the chart rebuilds, then the limits chip
                // rebuilds so its summary reads the new state.
                ApplyLimitsChoice(values[i]);
                Rebuild();
                _limitsChip?.Rebuild();
            });

        var phaseValues = PhaseValues();
        // The baseline picker appears only for the baseline choice, and only when there is more
        // than one phase to choose from.
        if (CurrentLimitsChoice() == LimitsBaselinePhase && phaseValues.Count > 1)
        {
            // A stored baseline name that is no longer among the phase values falls back to the
            // first value through EffectiveBaselinePhase.
            var baseline = Math.Max(0, phaseValues.IndexOf(EffectiveBaselinePhase(phaseValues)));
            list.Children.Add(StratumControlBar.ChipPicker(
                "Baseline", phaseValues,
                baseline,
                i =>
                {
                    _baselinePhase = phaseValues[i];
                    Rebuild();
                }));
        }
        if (_limitsSource == 1)
        {
            if (usesSigmaRows)
            {
                // The center value is checked by Ds for this analysis. Sigma has a lower bound of
                // 0 and is also checked by the engine validator.
                list.Children.Add(StratumControlBar.ChipDoubleField(
                    IsSmallShift ? "Target" : "Center Line",
                    _customCenter, double.MinValue, AnyValue,
                    v => { _customCenter = v; Rebuild(); },
                    v => Ds.ControlChartAcceptsCustomCenter(_analysisId, v)));
                list.Children.Add(StratumControlBar.ChipDoubleField(
                    "Sigma", _customSigma, 0, AnyValue,
                    v => { _customSigma = v; Rebuild(); },
                    EngineConstants.ControlChartAcceptsCustomSigma));
            }
            else
            {
                // Proportion charts label the custom center "p"; Count charts use "Center Line".
                list.Children.Add(StratumControlBar.ChipDoubleField(
                    _kind == Kind.Proportion ? "p" : "Center Line",
                    _customCenter, double.MinValue, AnyValue,
                    v => { _customCenter = v; Rebuild(); },
                    v => Ds.ControlChartAcceptsCustomCenter(_analysisId, v)));
            }
        }

        // A separator sets off the kind-specific parameters from the limits-source rows above.
        list.Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 4) });
        switch (_kind)
        {
            case Kind.Cusum:
                list.Children.Add(StratumControlBar.ChipDoubleField("k (slack)", _cusumK, 0, AnyValue,
                    v => { _cusumK = v; Rebuild(); }));
                list.Children.Add(StratumControlBar.ChipDoubleField("h (interval)", _cusumH, 0, AnyValue,
                    v => { _cusumH = v; Rebuild(); }));
                list.Children.Add(StratumControlBar.ChipCheck("Fast Initial Response (FIR)", _cusumFIR,
                    on => { _cusumFIR = on; Rebuild(); }));
                break;
            case Kind.Ewma:
                // λ is bounded to 0.01–1, while L, like CUSUM's k and h, only has a lower bound of
                // 0.
                list.Children.Add(StratumControlBar.ChipDoubleField("λ (weight)", _ewmaLambda, 0.01, 1,
                    v => { _ewmaLambda = v; Rebuild(); }));
                list.Children.Add(StratumControlBar.ChipDoubleField("L (width)", _ewmaL, 0, AnyValue,
                    v => { _ewmaL = v; Rebuild(); }));
                break;
            default:
                // The field shows the engine-resolved K sigma rather than the raw field, but an
                // edit stores the typed value into _kSigma.
                list.Children.Add(StratumControlBar.ChipDoubleField(
                    "K Sigma",
                    EngineConstants.ControlChartResolvedKSigma(_kSigma), 0, AnyValue,
                    v => { _kSigma = v; Rebuild(); },
                    EngineConstants.ControlChartAcceptsKSigma));
                break;
        }
    }

    // The moving-range rows: the method picker and the span stepper.
    private void BuildMovingRangeRows(StackPanel list)
    {
        // The method index points into the engine's "movingRangeMethod" labels. The span stepper
        // moves in steps of 1 between the engine's minimum and maximum.
        list.Children.Add(StratumControlBar.ChipPicker("Method",
            EngineConstants.PickerLabels("movingRangeMethod"),
            _mrMethod, i => { _mrMethod = i; Rebuild(); }));
        list.Children.Add(StratumControlBar.ChipStepper("Span",
            _mrSpan, EngineConstants.MovingRangeSpanMin(), EngineConstants.MovingRangeSpanMax(), 1,
            v => { _mrSpan = v; Rebuild(); }));
    }

    private void UpdateControlVisibility()
    {
        Show(_subgroupSizeStepper, _subgroupCol < 0);
        Show(_unitsPicker, _attrNormalize);
    }

    protected override void ReloadContent()
    {
        Rebuild();
    }

    // ---- limit-source/phase choice translation --------------------- //
    // The single choice picks a base limits source plus a phase mode:
    //   Estimate        -> (Estimated, estimated phase mode)
    //   Custom          -> (Custom, phaseMode ignored)
    //   Baseline phase  -> (Estimated, baselinePhase) [needs phaseCol]
    //   Each phase      -> (Estimated, eachPhase) [needs phaseCol]

    private int CurrentLimitsChoice()
    {
        // Custom wins over any phase state, and no phase column forces Estimate. For example,
        // _limitsSource 0, _phaseCol 2 and _phaseMode 1 read back as LimitsEachPhase.
        if (_limitsSource == 1) return LimitsCustom;       // Custom
        if (_phaseCol < 0) return LimitsEstimated;         // forced estimated
        return _phaseMode switch
        {
            1 => LimitsEachPhase,
            2 => LimitsEstimated,                          // estimated
            _ => LimitsBaselinePhase,                      // baselinePhase (phaseMode 0)
        };
    }

    private void ApplyLimitsChoice(int choice)
    {
        switch (choice)
        {
            case LimitsCustom:
                // Custom leaves _phaseMode untouched; CurrentLimitsChoice ignores it while
                // _limitsSource is 1.
                _limitsSource = 1;
                break;
            case LimitsEachPhase:
                _limitsSource = 0;
                _phaseMode = 1;
                break;
            case LimitsBaselinePhase:
                _limitsSource = 0;
                _phaseMode = 0;
                break;
            default:                                        // estimated
                _limitsSource = 0;
                // With a phase column, Estimate stores mode 2 so that CurrentLimitsChoice reads it
                // back as LimitsEstimated. Mode 0 would read back as the baseline phase. Without a
                // phase column the mode is ignored, so it is left at 0.
                _phaseMode = (_phaseCol >= 0) ? 2 : 0;
                break;
        }
    }

    private List<string> PhaseValues()
    {
        // The Ds result is copied into a new list, which callers index and search.
        if (_phaseCol < 0 || _analysisId.Length == 0) return new List<string>();
        return new List<string>(Ds.ControlChartPhaseValues(_analysisId));
    }

    private string EffectiveBaselinePhase(List<string> values)
    {
        // Values ["A","B"] with a stored "" give "A"; an empty list gives "".
        return values.Contains(_baselinePhase) ? _baselinePhase
             : (values.Count > 0 ? values[0] : "");
    }

    private string EmptyMessage() => _kind switch
    {
        Kind.Imr => Loc.T("Select a numeric column to chart."),
        Kind.Xbar => Loc.T("Select a numeric column and a subgroup column."),
        Kind.Proportion => Loc.T("Select a defectives column and a sample-size (or subgroup) column."),
        Kind.Count => Loc.T("Select a defect-count column."),
        _ => Loc.T("Select a numeric column to chart."),
    };

    /// <summary>
    /// Clamps to the unit interval, so 1.4 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private static double Clamp01(double v) => Math.Max(0, Math.Min(1, v));

    // Refreshes the inspector while it is shown.
    private void RefreshInspectorStyle()
    {
        // The null-conditional covers an inspector that has not been created yet.
        if (_inspectorVisible)
        {
            _inspector?.Refresh();
        }
    }
    /// <summary>
    /// Both masks are read once from native code when the type is initialised.
    /// </summary>
    private static readonly int AllRulesMask = StratumNative.ControlChartAllRulesMask();
    private static readonly int WesternElectricMask = StratumNative.ControlChartWesternElectricRulesMask();

    /// <summary>The chart's context menu: the exclusion commands above
    /// the standard card actions.</summary>
    private ContextMenu BuildChartContextMenu()
    {
        ContextMenu menu = new ContextMenu();
        var exclude = new MenuItem();
        // The toggle passes the chart's current size and the saved right-click point so Ds can
        // locate the point. The chart then rebuilds with the changed exclusions.
        exclude.Click += (_, _) =>
        {
            Ds.ControlChartToggleExclusion(_analysisId, _chart.ActualWidth, _chart.ActualHeight, _menuPoint.X, _menuPoint.Y);
            Rebuild();
        };
        var includeAll = new MenuItem { Header = Loc.T("Include All Points in Limits") };
        includeAll.Click += (_, _) =>
        {
            Ds.ControlChartClearExclusions(_analysisId);
            Rebuild();
        };
        var exclusionSeparator = new Separator();
        menu.Items.Add(exclude);
        menu.Items.Add(includeAll);
        menu.Items.Add(exclusionSeparator);
        CardMenu.AddCardActions(menu, this);
        menu.Items.Add(new Separator());
        // Runs every time the menu opens, so the header and enabled states always match the point
        // under the cursor.
        menu.Opened += (_, _) =>
        {
            var hasExclusions = Ds.ControlChartHasExclusions(_analysisId);
            // The point under the right-click on the drawn chart: 0 none, 1 included, 2 excluded.
            _menuPoint = System.Windows.Input.Mouse.GetPosition(_chart);
            // When the host shows something other than the chart, state is 0 and Ds is not
            // queried.
            int state = IsChartShown() ? Ds.ControlChartExclusionState(_analysisId, _chart.ActualWidth, _chart.ActualHeight, _menuPoint.X, _menuPoint.Y) : 0;
            // An excluded point offers "Include", an included one offers "Exclude", and with no
            // point under the cursor the item is disabled.
            exclude.Header = state == 2 ? Loc.T("Include Point in Limits") : Loc.T("Exclude Point from Limits");
            exclude.IsEnabled = state != 0;
            includeAll.IsEnabled = hasExclusions;
        };
        _notes.AttachTo(menu);
        return menu;
    }

    // ---- inspector ------------------------------------------------- //

    private void ComputeInspectorConfig()
    {
        // Panel titles and series rows come from Ds for the current analysis and feed the
        // inspector's configuration.
        _panelTitlesForInspector = Ds.ControlChartPanels(_analysisId)
            .Select(p => p.Title)
            .ToList();
        _seriesKeysForInspector = SeriesRows(Ds.SeriesTabRows(_analysisId));
    }

    // ---- annotations tab -------------------------------------------- //

    private List<string> AnnotationKinds()
    {
        // Center and limit annotations are always offered; zone annotations only while zone bands
        // are on.
        var kinds = new List<string> { "controlCenter", "controlLimit" };
        if (_showZones) kinds.Add("controlZone");
        return kinds;
    }

    // ---- inspector visibility --------------------------------------- //

    public override bool InspectorVisible => _inspectorVisible;
    public override void SetInspectorVisible(bool on) => ToggleInspector(on);

    private void ToggleInspector(bool on)
    {
        // A repeated call with the same state returns early, so visibility is not re-raised.
        if (_inspectorVisible == on) return;
        _inspectorVisible = on;
        if (on)
        {
            // Created once, docked right and inserted first in the chart area. Later hides only
            // collapse it, so its event handlers stay attached.
            if (_inspector == null)
            {
                _inspector = new ChartInspectorPanel(Ds, _analysisId)
                {
                    DisplayOptions = InspectorDisplayOptions,
                };
                _inspector.CloseRequested += HideInspector;
                _inspector.Changed += OnInspectorChanged;
                _inspector.ScopeChanged += UpdateGalleryFocusRing;
                DockPanel.SetDock(_inspector, Dock.Right);
                _chartArea.Children.Insert(0, _inspector);
            }

            _inspector.Visibility = Visibility.Visible;
            ConfigureInspector();
        }
        else if (_inspector != null)
        {
            _inspector.Visibility = Visibility.Collapsed;
            // Collapsing the inspector changes its scope state, so the gallery focus ring is
            // updated here too.
            UpdateGalleryFocusRing();
        }

        RaiseInspectorVisibility(on);
    }

    private void OnInspectorChanged()
    {
        if (_galleryActive)
        {
            // In gallery mode an edit needs a full re-render, done with _renderOnly set. The
            // finally block resets the flag even if Rebuild throws.
            _renderOnly = true;
            try
            {
                Rebuild();
            }
            finally
            {
                _renderOnly = false;
            }
            if (_built) RaiseChanged();
        }
        else
        {
            // The single chart only needs a repaint to pick up the style change.
            _chart.InvalidateVisual();
            if (_built) RaiseChanged();
        }
    }

    private void HideInspector() => SetInspectorVisible(false);

    private IEnumerable<string> SubgroupBinding()
    {
        var name = SavedName(_subgroupCol);
        // An unset column yields an empty sequence, otherwise a single name.
        return name.Length == 0 ? Array.Empty<string>() : new[] { name };
    }

    private IEnumerable<string> PhaseBinding()
    {
        var name = SavedName(_phaseCol);
        return name.Length == 0 ? Array.Empty<string>() : new[] { name };
    }

    /// <summary>
    /// Reference comparison: true only when the chart control itself is the host's content.
    /// </summary>
    private bool IsChartShown() => ReferenceEquals(_contentHost.Content, _chart);

    // Notifies the host of a change once built and refreshes the inspector.
    private void AfterRebuild()
    {
        if (_built) RaiseChanged();
        RefreshInspectorStyle();
    }

    /// <summary>
    /// Without a value column the geometry is empty and Ds is not called.
    /// </summary>
    private string ZoomGeometry(double w, double h) =>
        _valueCol < 0 ? "" : Ds.ControlChartZoomGeometry(_analysisId, w, h, "", 0);

    // ---- column role accessors --------------------------------------- //

    private int ValueColumn() => _valueCol;
    private void SetValueColumn(int i) => _valueCol = i;
    private int OrderColumn() => _orderCol;
    private void SetOrderColumn(int i) => _orderCol = i;
    private int PhaseColumn() => _phaseCol;
    private void SetPhaseColumn(int i) => _phaseCol = i;
    private int SubgroupColumn() => _subgroupCol;
    private void SetSubgroupColumn(int i) => _subgroupCol = i;
    private int SampleSizeColumn() => _sampleSizeCol;
    private void SetSampleSizeColumn(int i) => _sampleSizeCol = i;
    /// <summary>
    /// The same field as SampleSizeColumn, so attribute charts and Xbar share one sample-size
    /// selection.
    /// </summary>
    private int AttributeSampleSizeColumn() => _sampleSizeCol;
    private void SetAttributeSampleSizeColumn(int i) => _sampleSizeCol = i;

    private ISet<string> GalleryExcluded() => _roles.Excluded("gallery");

    // ---- control-bar callbacks --------------------------------------- //

    private void SetDispersionMode(int i)
    {
        _dispersionMode = i;
        Rebuild();
    }

    private void SetSubgroupSize(int v)
    {
        _subgroupSize = v;
        Rebuild();
    }

    private void SetAttributeMode(int i)
    {
        // Index 1 turns normalization off; 0 and 2 turn it on, and 2 also selects Laney. For
        // example, i = 2 gives normalize true and Laney true.
        _attrNormalize = !(i == 1);
        _laney = i == 2;
        Rebuild();
    }

    private void SetCountMode(int i)
    {
        // Unlike SetAttributeMode, index 0 here turns normalization off; 1 normalizes and 2
        // normalizes with Laney.
        _attrNormalize = i != 0;
        _laney = i == 2;
        Rebuild();
    }

    private string MovingRangeSummary() => _summaries.Get("movingRange");
    private string LimitsSummary() => _summaries.Get("limits");
    private string RulesSummary() => _summaries.Get("rules");

    private void SetRulesMask(int mask)
    {
        _rulesMask = mask;
        Rebuild();
        // The rules chip is rebuilt after the chart so its summary reflects the new mask.
        _rulesChip?.Rebuild();
    }

    private void EnableAllRules() => SetRulesMask(AllRulesMask);
    private void DisableAllRules() => SetRulesMask(0);
    private void UseWesternElectricRules() => SetRulesMask(WesternElectricMask);

    /// <summary>
    /// &lt;&lt; binds tighter than &amp;, so rule 1 tests value 1 and rule 4 tests value 8.
    /// </summary>
    private bool IsRuleEnabled(ControlRuleRunLength r) => (_rulesMask & 1 << (r.Rule - 1)) != 0;

    private void SetShowZones(bool on)
    {
        _showZones = on;
        Rebuild();
    }

    private void ToggleRuleBit(int bit, bool on)
    {
        // The argument is a bit value, not an index: mask 1 with bit 4 on gives 5, and off gives
        // 1.
        _rulesMask = on ? _rulesMask | bit : _rulesMask & ~bit;
        Rebuild();
    }

    private void ApplyRuleRunLength(int rule, int k)
    {
        SetRunLength(rule, k);
        Rebuild();
    }

    /// <summary>
    /// Null is tolerated, because optional controls may never have been created.
    /// </summary>
    internal static void Show(FrameworkElement c, bool show)
    {
        if (c != null)
            c.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
    }

    // ---- chart cells ------------------------------------------------- //

    private List<DrawOp> GalleryCellDisplayList(double w, double h) =>
        Ds.ControlChartDisplayList(_analysisId, "", 0, w, h);

    /// <summary>
    /// The single and gallery paths pass an empty key with mode 0; the keyed variants below pass
    /// the raw key with mode 1.
    /// </summary>
    private List<TooltipRow> QueryHit(double px, double py, double w, double h) =>
        Ds.ControlChartHitTest(_analysisId, "", 0, w, h, px, py);

    private void WireGalleryCell(int i, DisplayListChartView cell, List<RowMarkGesture> markers,
        List<Func<double, double, double, double, (int, string)?>> reveals)
    {
        // Cells beyond the marker list get neither row marking nor reveal; reveals is indexed with
        // the same i.
        if (i < markers.Count)
        {
            cell.EnableRowMarking(Ds, _analysisId, markers[i]);
            cell.EnableReveal(CellReveal(cell, reveals[i]));
        }
    }

    private List<DrawOp> KeyedDisplayList(string rawKey, double w, double h) =>
        Ds.ControlChartDisplayList(_analysisId, rawKey, 1, w, h);

    private List<TooltipRow> KeyedHitTest(string rawKey, double px, double py, double w, double h) =>
        Ds.ControlChartHitTest(_analysisId, rawKey, 1, w, h, px, py);

    /// <summary>
    /// The argument order differs from the other keyed calls: point first, then key and mode.
    /// </summary>
    private (int, string)? KeyedHitReveal(string rawKey, double w, double h, double px, double py) =>
        Ds.ControlChartHitReveal(_analysisId, w, h, px, py, rawKey, 1);

    /// <summary>
    /// Explicit numbers fix each kind's integer value.
    /// </summary>
    private enum Kind
    {
        Imr = 0,
        Xbar = 1,
        Proportion = 2,
        Count = 3,
        Cusum = 4,
        Ewma = 5,
    }
}
