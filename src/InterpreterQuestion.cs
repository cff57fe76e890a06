/*
 * Makes sure the R or Python program a workflow needs is saved in preferences and still exists,
 * asking the user when it is not. A small modal dialog is built in code, and then a file picker.
 * EnsureFor goes through the languages WorkflowScripts reports as missing and stops at the first
 * one left unsettled. Ensure reloads preferences on every call, so a choice saved by Set is seen
 * by later checks. Set saves the preferences and then applies them to the engine.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;

namespace StratumWin
{
    // Questions about the R or Python program a workflow needs, and the
    // dialog they are asked with.
    internal static partial class InterpreterQuestion
    {
        // False as soon as one of the programs the workflow needs is not
        // settled.
        public static bool EnsureFor(Window owner, string text, string path) {
            // Returns on the first language left unsettled, so the languages after it are not
            // asked about in that call.
            foreach (int language in WorkflowScripts.InterpretersMissing(text, path))
                if (!Ensure(owner, language, true)) return false;
            return true;
        }

        // True when the program for the language (0 = R, 1 = Python) is set
        // and still there; otherwise, when asked, offers to choose it.
        public static bool Ensure(Window owner, int language, bool ask = true) {
            var preferences = Preferences.Load();
            var path = language == 0 ? preferences.WorkflowRscriptPath : preferences.WorkflowPythonPath;
            // A saved path whose file has since been moved or deleted counts as unset, so the user
            // is asked again.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path)) return true;
            if (!ask) return false;
            var name = language == 0 ? "R" : "Python";
            int picked = Ask(owner, Loc.Fill("This workflow needs %@.", name),
                Loc.Fill("Choose the %@ program on this computer to run it.", name),
                [Loc.T("Choose…"), Loc.T("Not Now")]);
            // Picking "Not Now" (index 1), or closing the dialog, which also yields the last
            // index, returns false without opening the file picker.
            return picked == 0 && Choose(owner, language);
        }

        // Lets the user pick the program and saves it; false when the
        // dialog is dismissed.
        private static bool Choose(
            Window owner, int language)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Loc.Fill("Choose the %@ program a workflow runs.",
                    language == 0 ? "R" : "Python"),
                Filter = "*.exe|*.exe"
            };
            // ShowDialog returns a nullable bool, and both null and false are treated as
            // dismissed.
            if (dialog.ShowDialog(owner) != true) return false;
            Set(language, dialog.FileName);
            return true;
        }

        /// <summary>
        /// Loads the preferences anew and changes only the field for the language: 0 is R and any
        /// other value is Python. It saves them and then applies them to the engine so the next run
        /// uses the new path.
        /// </summary>
        private static void Set(int language, string path) {
            var preferences = Preferences.Load();
            if (language == 0)
                preferences.WorkflowRscriptPath = path;
            else
                preferences.WorkflowPythonPath = path;
            preferences.Save();
            preferences.ApplyToEngine();
        }

        // The index of the button the user picked; the last one when closed
        // without choosing.
        internal static int Ask(Window owner, string title, string text,
            IReadOnlyList<string> labels,
            [Optional, DefaultParameterValue(0)] int defaultButton,
            [Optional] string caption) {
            // Starting at the last index makes closing the window without a click give the same
            // result as the last button. For example, with the labels "Choose…" and "Not Now",
            // closing gives 1.
            int picked = labels.Count - 1;
            var window = new Window {
                Title = caption ?? title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner == null
                    ? WindowStartupLocation.CenterScreen
                    : WindowStartupLocation.CenterOwner,
                Owner = owner, 
                ShowInTaskbar = false,
                Background = SystemColors.WindowBrush,
                FontSize = StratumTheme.BodySize
            };
            var body = new StackPanel { Margin = new Thickness(18), MaxWidth = 460 };
            body.Children.Add(new TextBlock {
                Text = title, FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            });
            body.Children.Add(new TextBlock {
                Text = text, TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 14)
            });
            var buttonRow = new WrapPanel {
                HorizontalAlignment = HorizontalAlignment.Right
            };
            for (int i = 0; i < labels.Count; i++) {
                // A for loop shares one i across iterations, so each handler captures its own
                // copy; otherwise every button would report labels.Count.
                int at = i;
                // Enter activates the defaultButton and Escape activates the last button, matching
                // the result of closing the window.
                var button = new Button {
                    Content = labels[i],
                    Padding = new Thickness(10, 3, 10, 3),
                    Margin = new Thickness(6, 0, 0, 0),
                    IsDefault = i == defaultButton,
                    IsCancel = i == labels.Count - 1
                };
                button.Click += (_, _) => { picked = at; window.Close(); };
                buttonRow.Children.Add(button);
            }
            body.Children.Add(buttonRow);
            window.Content = body;
            // Blocks until the window closes, so picked then holds either the clicked index or its
            // starting value.
            window.ShowDialog();
            return picked;
        }
    }
}
