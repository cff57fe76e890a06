using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace StratumWin.Controls
{
    // Stacks its AlwaysAlign children on one shared baseline. DockPanel cannot do this:
    // Dock.Bottom fills its whole line, so a second block below the notes would land at
    // the foot of the page instead of right under them.
    internal sealed class ReportFootnoteStack : Panel
    {
        /// <summary>
        /// Desired width is 0 so the stack never widens its parent; height is the tallest child's
        /// line.
        /// </summary>
        protected override Size MeasureOverride(Size available)
        {
            double desired = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(available);
                desired = Math.Max(desired, AlwaysAlignFootnotes.Line(child));
            }
            return new Size(0, desired);
        }

        protected override Size ArrangeOverride(Size final)
        {
            double extent = 0;
            foreach (UIElement child in InternalChildren.Cast<UIElement>())
                extent = Math.Max(extent, AlwaysAlignFootnotes.Line(child));
            // Under an unbounded height, the parent page's rendered height is used so children
            // still sit at the page foot; without a page the tallest child sets it.
            double bottom = final.Height;
            if (double.IsInfinity(bottom))
            {
                bottom = extent;
                if (Parent is UIElement page && page.RenderSize.Height > 0) bottom = page.RenderSize.Height;
            }
            // Every child's bottom lands on the same line, each rising by its own height.
            foreach (UIElement child in InternalChildren)
                child.Arrange(new Rect(0, bottom - AlwaysAlignFootnotes.Line(child), final.Width,
                                       AlwaysAlignFootnotes.Line(child)));
            return final;
        }
    }
}
