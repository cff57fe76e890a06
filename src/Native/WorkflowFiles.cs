using System;
using System.Collections.Generic;

namespace StratumWin.Native
{
    // The result panel's follow-ups: saving the run's files and showing its log and export notes.
    internal static class WorkflowFiles
    {
        // Writes each of the run's files, the base64 read back into bytes; returns the first saved path.
        public static string? Write(IEnumerable<WorkflowRunResult.File> files)
        {
            string? first = null;
            foreach (var file in files) {
                // Files are written in the order given; a bad base64 string throws FormatException
                // and stops the loop, leaving earlier files already written.
                var error = Dataset.WriteExportFile(file.Path, Convert.FromBase64String(file.Data));
                // WriteExportFile returns null when written, else its message; keeps the first
                // written file's own path, and later paths do not replace it.
                if (error is null) first ??= file.Path;
            }
            // Null when there are no files or none was written.
            return first;
        }

        // The run's log, on a plain informational dialog.
        public static void ShowLog(System.Windows.Window owner, IReadOnlyList<string> log)
        {
            // An empty log shows no dialog at all.
            if (log.Count == 0) return;
            System.Windows.MessageBox.Show(owner, string.Join("\n", log), Loc.T("The workflow’s log"),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        // The run's export notes, on the same dialog kind the log uses above.
        public static void ShowExportNotes(System.Windows.Window owner, IReadOnlyList<string> notes)
        {
            // Notes are separated by a blank line, unlike log lines, and no dialog appears when
            // there are none.
            if (notes.Count == 0) return;
            System.Windows.MessageBox.Show(owner, string.Join("\n\n", notes), Loc.T("Exported with changes"),
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }
    }
}
