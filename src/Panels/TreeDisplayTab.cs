/*
 * Builds the Node Display section of the tree tab: a header with an info hint, then one chip check
 * for each bit of `flags`. Toggling a chip calls `setFlag` with that chip's bit and new state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>The Tree Inspector tab — Node Display toggles applied through one bound
/// command path.</summary>
internal static class TreeDisplayTab
{
    public static string Title => Loc.T("Tree");

    public static UIElement Build(int flags, bool isClassification, Action<int, bool> setFlag)
    {
        var s = new StackPanel();
        s.Children.Add(Hints.WithHint<UIElement>(InfoButton.Beside(StratumControlBar.SectionHeader(Loc.T("Node Display")),
            Loc.T("These toggles affect the tree diagram. The Chart tab styles its title; switch the View to Variable Importance for the bar chart's Axes, Series, and Legend."),
            Loc.T("Node Display"), true), "inspector.treeDisplay"));
        Chip("Show node counts (n)", 2);
        Chip("Show Yes / No branch labels", 4);
        Chip("Color nodes by class / mean", 8);
        Chip("Prefix terminal nodes with response", 16);
        Chip("Show top-node split score", 32);
        // The class-probability chip exists only for classification trees.
        if (isClassification) Chip("Show class probability in leaves", 64);
        return s;

        // A chip is checked when its bit is set in `flags`; for example, flags 6 (2|4) checks node
        // counts and branch labels only.
        void Chip(string label, int bit) => s.Children.Add(
            StratumControlBar.ChipCheck(label, (flags & bit) != 0, on => setFlag(bit, on)));
    }
}
