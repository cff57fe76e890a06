/*
 * Builds the class-weight controls for one analysis into a panel and keeps them in step with the
 * dataset. Each mode's radio button calls ApplyMode, which gathers typed weights from drafts,
 * writes the mode and weights with SetTreeClassWeights, rereads the stored state and calls
 * changed. RebuildRows then shows per-class text boxes only while the custom mode is active. Edits
 * stay as raw text in drafts until a commit reads them.
 */
using System.Windows;
using System.Windows.Controls;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin.Controls;

/// <summary>The Tree section's class-weight choice: one radio button per mode, plus a
/// per-class weight table when the custom mode is selected.</summary>
public static class ClassWeightsControls
{
    public static void Build(Panel box, Dataset ds, string analysisId, Action changed)
    {
        // With no state or no modes, nothing is added to the panel and changed is never called.
        var state = ds.TreeClassWeights(analysisId);
        if (state == null || state.Modes.Count == 0) return;   // not a classification tree

        // The local mode is the value the handlers compare against, and ApplyMode updates it.
        int customMode = state.CustomMode;
        int mode = state.Mode;
        // Keyed by class name, so two classes with the same name would share one entry.
        var drafts = new Dictionary<string, string>();          // class name → unparsed entry

        box.Children.Add(StratumControlBar.SectionHeader(Loc.T("Class Weights")));
        var stack = new StackPanel { ToolTip = Loc.T("How much each class's rows count. Balanced weighs every class the same in total, so a rare class is not outvoted by a common one; Custom sets a weight per class.") };
        box.Children.Add(stack);
        var rows = new StackPanel();
        box.Children.Add(rows);

        for (int i = 0; i < state.Modes.Count; i++)
        {
            int m = i;
            // Putting analysisId in GroupName keeps the radio groups of different analyses from
            // unchecking each other.
            var r = new RadioButton
            {
                Content = state.Modes[i], GroupName = "classWeights-" + analysisId,
                IsChecked = i == mode,
                FontSize = StratumTheme.BodySize, Margin = new Thickness(0, 2, 0, 2)
            };
            r.Checked += (_, _) =>
            {
                // Checking the mode that is already current does nothing.
                if (m == mode) return;
                ApplyMode(m);
                RebuildRows();
            };
            stack.Children.Add(r);
        }

        // The callback reapplies the current mode, which commits any typed weights without
        // switching mode.
        StratumControlBar.SetDraftCommit(rows, () => ApplyMode(mode));
        RebuildRows();

        void RebuildRows()
        {
            rows.Children.Clear();
            // The rows are cleared first, so leaving the custom mode removes the old boxes.
            if (mode != customMode) return;                     // a derived mode has no table

            for (int i = 0; i < state.Classes.Count; i++)
            {
                string cls = state.Classes[i];
                var dock = new DockPanel { Margin = new Thickness(0, 2, 0, 2), LastChildFill = true };
                var field = new TextBox
                {
                    Text = StatsFormat.FieldText(state.Weights[i], 3),
                    Width = 72,
                    FontSize = StratumTheme.BodySize,
                    TextAlignment = TextAlignment.Right,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                // Typing only records the text; nothing is parsed or sent until ApplyMode runs.
                field.TextChanged += (_, _) => drafts[cls] = field.Text;
                DockPanel.SetDock(field, Dock.Right);
                dock.Children.Add(field);
                dock.Children.Add(new TextBlock
                {
                    Text = cls,
                    FontSize = StratumTheme.BodySize,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Margin = new Thickness(0, 0, 8, 0)
                });
                rows.Children.Add(dock);
            }
        }

        // Returns null when no class yields a number, and ApplyMode reads that as nothing to send.
        // Drafts are cleared even when their text produced no value.
        Dictionary<string, double> Committed()
        {
            var values = new Dictionary<string, double>();
            for (int i = 0; i < state.Classes.Count; i++)
            {
                string cls = state.Classes[i];
                drafts.TryGetValue(cls, out string? text);
                // Both bounds are infinite, so any number CommittedDraft returns is kept.
                if (StatsFormat.CommittedDraft(text, state.Weights[i], double.NegativeInfinity, double.PositiveInfinity) is double v)
                    values[cls] = v;
            }
            drafts.Clear();
            return values.Count > 0 ? values : null!;
        }

        void ApplyMode(int newMode)
        {
            var weights = Committed();
            // A commit on the current mode with no edits returns here, without calling
            // SetTreeClassWeights or changed.
            if (newMode == mode && weights == null) return;     // nothing to change
            mode = newMode;
            // Switching mode with no edits sends an empty dictionary rather than null.
            ds.SetTreeClassWeights(analysisId, mode, weights ?? new Dictionary<string, double>());
            var fresh = ds.TreeClassWeights(analysisId);
            // Copies the stored weights and mode back so later rows and fallbacks use them. If the
            // reread gives null, the old values stay.
            if (fresh != null) { state.Weights = fresh.Weights; state.Mode = fresh.Mode; }
            changed();                                          // a transformed fit differs
        }
    }
}
