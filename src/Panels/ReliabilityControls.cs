/*
 * Adds reliability-analysis controls to a control bar and keeps the dataset's stored reliability
 * config in step with them. The Items picker offers the numeric columns, and the Reversed picker
 * offers only the currently chosen items. Every change, including those from the missing-rows
 * menu, the optional Omega toggle and ToggleReversed, goes through Commit. Commit trims the
 * reversed set to the current items, stores the config and then runs the caller's callback.
 */
using System.Collections.Immutable;
using System.Linq;
using StratumWin.Native;
using StratumWin.Controls;

namespace StratumWin.Panels
{
    internal sealed class ReliabilityControls
    {
        private readonly Dataset _ds;
        private readonly string _analysisId;
        private readonly Action _onChanged;
        private readonly ReliabilityConfig _cfg;
        /// <summary>
        /// The same list object backs the Reversed picker's options, so it is changed in place
        /// rather than replaced.
        /// </summary>
        private readonly List<string> _items;
        private readonly HashSet<string> _reversed;
        private readonly ColumnPickerHandle _reversedPicker;

        /// <summary>Adds the Items and Reversed pickers, the missing-rows menu and (when shown) the
        /// Omega toggle to <paramref name="bar"/>; every change is stored, then <paramref name="onChanged"/> runs.</summary>
        public ReliabilityControls(StratumControlBar bar, Dataset ds, string analysisId, Action onChanged, bool showsOmega)
        {
            _ds = ds;
            _analysisId = analysisId;
            _onChanged = onChanged;
            _cfg = ds.GetReliability(analysisId) ?? new ReliabilityConfig();
            _items = new List<string>(_cfg.Items);
            _reversed = new HashSet<string>(_cfg.Reversed);
            var numeric = ds.NumericColumns().ConvertAll(c => c.Name);
            var itemSel = new HashSet<string>(_items);
            bar.AddColumnPicker("Items", numeric, itemSel, () =>
            {
                // Items keep the dataset's column order.
                _items.Clear();
                // For example, with numeric columns [A, B, C] and a selection of {C, A}, the items
                // become [A, C].
                _items.AddRange(numeric.Where(itemSel.Contains));
                _cfg.Items = new List<string>(_items);
                // Runs only on user changes after construction, when _reversedPicker has been
                // assigned; the refresh shows the new item list.
                _reversedPicker.Refresh();
                Commit();
            }).Button.WithHint("reliability.items");
            // The Reversed picker offers only the chosen items.
            _reversedPicker = bar.AddColumnPicker("Reversed", _items, _reversed, Commit);
            _reversedPicker.Button.WithHint("reliability.reversed");
            AddRest(bar, showsOmega);
        }

        public void ToggleReversed(string item)
        {
            // Removes the item when it is present and adds it otherwise.
            if (!_reversed.Remove(item)) _reversed.Add(item);
            _reversedPicker.Refresh();
            Commit();
        }

        private void Commit()
        {
            // Drops reversed entries that are no longer items; for example, items [A, C] and
            // reversed {B, C} store [C], listed in item order.
            _reversed.IntersectWith(_items);
            _cfg.Reversed = _items.Where(_reversed.Contains).ToList();
            _ds.SetReliability(_analysisId, _cfg);
            _onChanged();
        }

        private void AddRest(StratumControlBar bar, bool showsOmega)
        {
            var cfg = _cfg;
            var choices = EngineConstants.PickerChoices("correlationDeletion");
            // An unknown stored deletion mode shows the first choice instead of the -1 from
            // FindIndex.
            int current = Math.Max(0, choices.ToList().FindIndex(c => c.Raw == cfg.Deletion));
            bar.AddMenuPicker("Missing rows", EngineConstants.PickerLabels("correlationDeletion"), current, i =>
            {
                cfg.Deletion = choices[i].Raw;
                Commit();
            }).WithHint("reliability.deletion");

            if (!showsOmega) return;
            bar.AddToggle("Omega", cfg.Omega, on =>
            {
                cfg.Omega = on;
                Commit();
            }).WithHint("reliability.omega");
        }
    }
}
