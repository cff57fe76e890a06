using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StratumWin.Controls
{
    // Stacks its AlwaysAlign children on one shared baseline. DockPanel cannot do this:
    // Dock.Bottom fills its whole line, so a second block below the notes would land at
    // the foot of the page instead of right under them.
    internal sealed class ReportFootnoteStack : Panel
    {
        /// <summary>
        /// Desired width is the first child's, so the notes never widen their table; height is
        /// the tallest child's line.
        /// </summary>
        protected override Size MeasureOverride(Size available)
        {
            double desired = 0, width = 0;
            // The notes wrap at the width of the first child, the table they annotate, which
            // also sets the stack's width.
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(width > 0 ? new Size(width, available.Height) : available);
                if (width == 0) width = child.DesiredSize.Width;
            }
            foreach (UIElement child in InternalChildren)
                desired = Math.Max(desired, AlwaysAlignFootnotes.Line(child));
            return new Size(width, desired);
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

    /// <summary>
    /// Where a child of a <see cref="ReportFootnoteStack"/> sits: its line is the distance from
    /// its top to the stack's shared bottom, its own height plus the heights of the children
    /// after it, so each child rests right above the next.
    /// </summary>
    internal static class AlwaysAlignFootnotes
    {
        /// <summary>The child's line; a child outside a panel is its own height.</summary>
        public static double Line(UIElement child)
        {
            double line = child.DesiredSize.Height;
            if (VisualTreeHelper.GetParent(child) is not Panel panel) return line;
            bool after = false;
            foreach (UIElement sibling in panel.Children)
            {
                if (after) line += sibling.DesiredSize.Height;
                else after = ReferenceEquals(sibling, child);
            }
            return line;
        }
    }
}
