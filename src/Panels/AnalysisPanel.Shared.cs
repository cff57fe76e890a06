using System;
using System.Collections.Generic;
using StratumWin.Native;

namespace StratumWin.Panels
{
    /// The members every panel shares that the first half leaves out.
    public abstract partial class AnalysisPanel
    {
        /// The window's name for ChartChanged; Release clears both.
        public event Action? Changed
        {
            add => ChartChanged += value;
            remove => ChartChanged -= value;
        }

        /// The primary column for a parameter set: current while it is still picked, else the
        /// first picked axis entry, else -1.
        protected static int PrimaryPick(List<(string Name, int Index)> axis, ISet<string> picked, int current) =>
            AnalysisPanelRules.PrimaryPick(axis, picked, current);

        /// One report table through the card's presentation, as the list overload does for sections.
        protected void ApplyCardNotes(ReportTable table) =>
            ApplyCardNotes(new[] { table }, t => t.SectionKey, t => t);

        /// Add the bar's view toggles (Zoom where the chart zooms, and Tooltips), kept per
        /// analysis; each toggle writes the setting and rebuilds.
        protected void AddInteractionToggles(Action rebuild, bool showsZoom)
        {
            var (zoom, tooltips) = Ds.GetInteraction(AnalysisId);
            Bar.AddViewToggles(showsZoom, zoom, tooltips,
                on => { Ds.SetInteraction(AnalysisId, on, Ds.GetInteraction(AnalysisId).Tooltips); rebuild(); },
                on => { Ds.SetInteraction(AnalysisId, Ds.GetInteraction(AnalysisId).Zoom, on); rebuild(); });
        }

        /// Apply the pending scroll offsets to the panel's scroll viewers in capture order, then
        /// show the content once nothing is pending.
        private void SettleRestore()
        {
            if (_scrollRestore is null) return;
            var views = ScrollViews();
            if (_scrollRestore.Settle(AsyncContentPending, views.Count) is { } offsets)
                for (int i = 0; i < views.Count; i++)
                {
                    views[i].ScrollToHorizontalOffset(offsets[i].Horizontal);
                    views[i].ScrollToVerticalOffset(offsets[i].Vertical);
                }
            if (!_scrollRestore.IsPending) RevealAfterRestore();
        }
    }
}
