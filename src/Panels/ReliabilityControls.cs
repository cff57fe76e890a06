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
        private readonly List<string> _items;
        private readonly HashSet<string> _reversed;
        private readonly ColumnPickerHandle _reversedPicker;

        public void ToggleReversed(string item)
        {
            // Remove returns false when the item was absent, so one call flips its reversed state.
            if (!_reversed.Remove(item)) _reversed.Add(item);
            _reversedPicker.Refresh();
            Commit();
        }

        private void Commit()
        {
            // Drops reversed names that are no longer items before saving.
            _reversed.IntersectWith(_items);
            // Saved in item order rather than set order, so the stored list is stable.
            _cfg.Reversed = _items.Where(_reversed.Contains).ToList();
            _ds.SetReliability(_analysisId, _cfg);
            _onChanged();
        }

        private void AddRest(StratumControlBar bar, bool showsOmega)
        {
            var cfg = _cfg;
            var choices = EngineConstants.PickerChoices("correlationDeletion");
            // An unknown saved deletion mode selects the first choice.
            int current = Math.Max(0, choices.ToList().FindIndex(c => c.Raw == cfg.Deletion));
            bar.AddMenuPicker("Missing rows", EngineConstants.PickerLabels("correlationDeletion"), current, i =>
            {
                cfg.Deletion = choices[i].Raw;
                Commit();
            }).WithHint("reliability.deletion");

            // Without omega support the toggle is not added and the stored Omega value is left as
            // it is.
            if (!showsOmega) return;
            bar.AddToggle("Omega", cfg.Omega, on =>
            {
                cfg.Omega = on;
                Commit();
            }).WithHint("reliability.omega");
        }
    }
}
