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
        protected static int PrimaryPick(List<(string Name, int Index)> axis, ISet<string> picked, int current)
        {
            foreach (var a in axis)
                if (a.Index == current && picked.Contains(a.Name)) return current;
            foreach (var a in axis)
                if (picked.Contains(a.Name)) return a.Index;
            return -1;
        }

        /// Lays a sectioned report out: the first section in <paramref name="main"/> under
        /// <paramref name="mainHeader"/>, each further one as a titled section added to
        /// <paramref name="stack"/> and handed to <paramref name="added"/>, then the report heading.
        protected void LayOutSections(System.Windows.Controls.StackPanel stack, System.Windows.Controls.TextBlock mainHeader,
            Controls.ReportView main, IReadOnlyList<AnovaSection> sections, string? banner, Action rebuild,
            Action<System.Windows.Controls.TextBlock, Controls.ReportView> added,
            Func<AnovaSection, Func<int, System.Windows.Controls.ContextMenu?>?>? rowMenu = null)
        {
            var first = sections[0];
            TitleSection(mainHeader, first.Label);
            main.SectionKey = first.SectionKey;
            main.SectionLabel = first.Label;
            SeedReportHidden(main, rebuild);
            main.Load(first.Table, banner);
            for (int i = 1; i < sections.Count; i++)
            {
                var s = sections[i];
                var (header, view) = AddReportSection(stack, s.Label, s.SectionKey, s.Table, rebuild, rowMenu?.Invoke(s));
                added(header, view);
            }
            PutReportHeading(stack);
        }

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
