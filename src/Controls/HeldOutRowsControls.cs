using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>
/// The Setup tab's Held-Out Rows group: which rows are left out when the data is fitted, a column that decides
/// the split itself, the validation and test fractions, and the two options that only apply once something is
/// held out.
/// </summary>
public static class HeldOutRowsControls
{
    /// <summary>Which column decides the split, and the fractions used when no column does.</summary>
    public sealed class State
    {
        /// A column of 0, 1 and 2, or a column of those names. Empty reads as none.
        public string Column { get; set; } = "";

        /// <summary>
        /// Fraction of rows held out for validation; its slider's ceiling depends on Test, so the
        /// two together never exceed what the engine allows.
        /// </summary>
        public double Validation { get; set; }

        /// <summary>
        /// Fraction of rows held out as a test set; its slider's ceiling depends on Validation in
        /// the same way.
        /// </summary>
        public double Test { get; set; }

        /// <summary>
        /// Hold out the same fraction of every response class. Shown only for classification.
        /// </summary>
        public bool Stratify { get; set; } = true;

        /// <summary>
        /// Stop adding trees once the hold-out deviance stops falling.
        /// <c>null</c> leaves the option out of the group.
        /// </summary>
        public bool? EarlyStopping { get; set; }
    }

    /// <summary>
    /// Reads the analysis's validation column back into the state.
    /// </summary>
    public static void Reload(State st, Dataset ds, string analysisId)
    {
        // Only the column is reloaded; the fractions and options keep whatever the state already
        // holds.
        st.Column = ds.ModelValidationColumn(analysisId);
    }

    /// <summary>
    /// Adds the group to the panel and returns the action that brings it back in line with the state.
    /// </summary>
    public static Action Build(Panel box, Dataset ds, string analysisId, State st,
        Func<bool> isClassification, string validationHelp, Action changed, Action columnsAdded)
    {
        // The picker edits this set in place, so at most one name is ever in it (maxSelections is
        // 1).
        var columnSel = new HashSet<string>();
        if (st.Column.Length > 0)
            columnSel.Add(st.Column);

        // A no-op until the real refresh is assigned below; the picker callback and the slider
        // handlers capture the variable, not this value.
        Action refresh = () => { };
        // The column list is read live, so a column saved while the panel is open is offered too.
        var picker = StratumControlBar.ColumnPicker("Validation Column", new LiveColumnNames(ds), columnSel,
            () =>
            {
                // An empty selection means None, which hands the split back to the fractions.
                st.Column = columnSel.Count > 0 ? First(columnSel) : "";
                changed();
                refresh();
            },
            true, maxSelections: 1, requireSelection: false, noneLabel: Loc.T("None"),
            columnLabelResolver: ds.ColumnLabelFor);
        picker.Button.ToolTip = Loc.T("A column naming each row's role — 0, 1 and 2, or Training, Validation and Test. A row with any other value is left out of the fit. None = draw the roles from the fractions below.");
        box.Children.Add(StratumControlBar.LabeledChipRow(Loc.T("Validation Column"), picker.Button));

        // While true, slider commits update the state without raising changed or refresh, so the
        // Save button can commit both drafts and report one change.
        bool batching = false;
        // The ceilings of both sliders depend on both shown values, so each drag re-clamps the other slider.
        double shownValidation = st.Validation;
        double shownTest = st.Test;
        // Placeholders so the slider callbacks below can call actions that are only defined once
        // every control exists.
        Action applyEnablement = () => { };
        Action applyCeilings = () => { };
        // The starting ceiling comes from the other slider's current value, so the initial range
        // is already consistent.
        var validation = StratumControlBar.ChipSlider("Validation", st.Validation, 0, EngineConstants.ValidationMaxValidationFraction(st.Test),
            v => { st.Validation = v; if (!batching) { changed(); refresh(); } },
            v => { shownValidation = v; applyCeilings(); applyEnablement(); });
        validation.ToolTip = Loc.T(validationHelp);
        var test = StratumControlBar.ChipSlider("Test Set", st.Test, 0, EngineConstants.ValidationMaxTestFraction(st.Validation),
            v => { st.Test = v; if (!batching) { changed(); refresh(); } },
            v => { shownTest = v; applyCeilings(); applyEnablement(); });
        test.ToolTip = Loc.T("Hold out this fraction of rows as a test set: it never touches the fit and is scored once on the final model, for an unbiased out-of-sample error. 0% = no test set.");

        var stratify = StratumControlBar.ChipCheck("Stratify by Response", st.Stratify, on => { st.Stratify = on; changed(); });
        stratify.ToolTip = Loc.T("Hold out the same fraction of every response class, so a rare class is represented in each set.");

        // Null unless the state carries an early-stopping value; every later use checks for null.
        CheckBox? early = null;
        if (st.EarlyStopping.HasValue)
        {
            early = StratumControlBar.ChipCheck("Early Stopping", st.EarlyStopping.Value, on => { st.EarlyStopping = on; changed(); });
            early.ToolTip = Loc.T("Keep only the trees up to the iteration where the validation deviance is lowest.");
        }

        var save = new Button { Content = Loc.T("Save as Column"), Margin = new Thickness(0, 6, 0, 2), HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
        save.ToolTip = Loc.T("Add this split to the data as a Validation column and use it from now on, so editing the data can never move a row between training, validation and test. Other models can then choose the same column.");
        save.Click += (_, _) =>
        {
            // Kept so that changed fires only when committing the drafts actually moved a
            // fraction.
            double validationBefore = st.Validation;
            double testBefore = st.Test;
            // The typed text of both fraction boxes is committed first, so the column is written for the
            // fractions the analysis will actually run with.
            batching = true;
            // The finally resets batching even if a commit throws, so later slider edits still
            // raise changed.
            try
            {
                StratumControlBar.CommitDrafts(validation);
                StratumControlBar.CommitDrafts(test);
            }
            finally
            {
                batching = false;
            }
            // Exact comparison is intended: any committed difference, however small, counts as a
            // change.
            if (st.Validation != validationBefore || st.Test != testBefore)
                changed();

            var column = ds.ModelSaveValidationColumn(analysisId);
            // Null or empty means no column was written; the state is left as it was.
            if (column == null || column.Length <= 0)
            {
                // Nothing was written: the panel is refreshed to show the unchanged state.
                refresh();
                return;
            }
            // The saved column becomes the split from now on, replacing the fractions.
            st.Column = column;
            changed();
            refresh();
            // Fired after the refresh, so the column list already offers the new column.
            columnsAdded();
        };

        box.Children.Add(validation);
        box.Children.Add(test);
        box.Children.Add(stratify);
        if (early != null)
            box.Children.Add(early);
        box.Children.Add(save);

        // Retries refresh every 150 ms while the save option is still pending, and is stopped as
        // soon as enablement stops reporting pending.
        var fallBackTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        fallBackTimer.Tick += (_, _) => refresh();

        applyEnablement = () =>
        {
            // Enablement is decided from the shown values, not the committed ones, so the controls
            // react during a drag.
            var enabled = ds.HeldOutControlsEnablement(analysisId, st.Column, shownValidation, shownTest);
            validation.IsEnabled = enabled.Fractions;
            test.IsEnabled = enabled.Fractions;
            stratify.IsEnabled = enabled.Stratify;
            if (early != null)
                early.IsEnabled = enabled.EarlyStopping;
            save.IsEnabled = enabled.SaveColumn;
            // Stopped on every pass, so at most one timer is running and it ends once nothing is
            // pending.
            fallBackTimer.Stop();
            if (enabled.SaveColumnPending)
                fallBackTimer.Start();
        };
        applyCeilings = () =>
        {
            SetMaximum(validation, EngineConstants.ValidationMaxValidationFraction(shownTest));
            SetMaximum(test, EngineConstants.ValidationMaxTestFraction(shownValidation));
        };
        refresh = () =>
        {
            // The picker is resynchronised only when the state's column was changed from outside,
            // for example by Save as Column.
            var column = columnSel.Count > 0 ? First(columnSel) : "";
            if (column != st.Column)
            {
                columnSel.Clear();
                if (st.Column.Length > 0)
                    columnSel.Add(st.Column);
                picker.Refresh();
            }

            applyCeilings();
            // Stratify is hidden rather than disabled when the response is not a classification.
            stratify.Visibility = Show(isClassification());
            applyEnablement();
        };

        // Run once so the first display already has the right ceilings, visibility and enablement.
        refresh();
        return refresh;
    }

    private static Visibility Show(bool on) => on ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Moves the slider's maximum, and its percent steps with it. An equal maximum is left alone: rewriting it
    /// would only disturb a draft the user is still typing.
    /// </summary>
    private static void SetMaximum(FrameworkElement chipSlider, double max)
    {
        // Anything that is not a panel is left alone; only slider children are adjusted.
        if (chipSlider is not Panel panel)
            return;

        foreach (var child in panel.Children)
        {
            if (child is Slider slider && slider.Maximum != max)
            {
                slider.Maximum = max;
                StratumControlBar.ApplyPercentSteps(slider);
            }
        }
    }

    /// <summary>
    /// Returns an arbitrary element; it is only used on sets holding at most one name.
    /// </summary>
    private static string First(HashSet<string> set)
    {
        foreach (var item in set)
            return item;
        return "";
    }

    /// <summary>
    /// Reads the dataset's column names at every call, so columns added while the panel is open are offered too.
    /// </summary>
    private sealed class LiveColumnNames : IReadOnlyList<string>
    {
        private readonly Dataset _ds;

        public LiveColumnNames(Dataset ds) => _ds = ds;

        /// <summary>
        /// Every member reads ColumnNames anew, so the count and the items reflect the dataset at
        /// the time of each call.
        /// </summary>
        public string this[int index] => _ds.ColumnNames[index];

        public int Count => _ds.ColumnNames.Count;

        public System.Collections.Generic.IEnumerator<string> GetEnumerator() => _ds.ColumnNames.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
