using Microsoft.Win32;
using System.IO;
using System.Windows;
using StratumWin.Licensing;
using StratumWin.Native;

namespace StratumWin;

/// <summary>The document's own workflow (the one the Workflow pane shows): New, Open, Save and
/// Save As, and the question before it is replaced or the window closes.</summary>
internal static class WorkflowSaving
{
    /// <summary>False while the licence locks workflows.</summary>
    public static bool IsUnlocked => LockedFeaturePanel.LockingWorkflows() == null;

    /// <summary>Saves the workflow, asking where for Save As or one never saved; false when it
    /// was not saved.</summary>
    public static bool Save(Window owner, Document document, Dataset table, bool saveAs = false)
    {
        var path = document.WorkflowPath;
        if (saveAs || path is null)
        {
            var dialog = new SaveFileDialog
            {
                Filter = DatasetIO.WorkflowFilter, DefaultExt = DatasetIO.WorkflowExtension,
                FileName = path is null ? Loc.T("Untitled Workflow") : Path.GetFileName(path),
            };
            if (dialog.ShowDialog(owner) != true) return false;
            path = dialog.FileName;
        }
        var saved = document.SaveWorkflow(path, table);
        if (!saved.Ok)
        {
            Warn(owner, saved.Error is { Length: > 0 } e ? e : Loc.T("Save Workflow failed."), "Save Workflow");
            return false;
        }
        WorkflowRecentsMenu.Add(path);
        WorkflowFiles.ShowExportNotes(owner, saved.Notes);
        return true;
    }

    /// <summary>Chooses a workflow file and opens it in the document.</summary>
    public static void Open(Window owner, Document document, Dataset table)
    {
        var dialog = new OpenFileDialog { Filter = DatasetIO.WorkflowFilter };
        if (dialog.ShowDialog(owner) != true) return;
        OpenFile(owner, document, table, dialog.FileName);
    }

    /// <summary>Opens a workflow file in the document, in place of its workflow.</summary>
    public static void OpenFile(Window owner, Document document, Dataset table, string path)
    {
        if (!AskToSave(owner, document, table)) return;
        var opened = document.OpenWorkflow(path);
        if (!opened.Ok)
        {
            Warn(owner, opened.Error is { Length: > 0 } e ? e : Loc.T("Open Workflow failed."), "Open Workflow");
            return;
        }
        WorkflowRecentsMenu.Add(path);
    }

    /// <summary>Starts an empty workflow in the document.</summary>
    public static void StartNew(Window owner, Document document, Dataset table)
    {
        if (!AskToSave(owner, document, table)) return;
        document.NewWorkflow();
    }

    /// <summary>Offers to save a workflow with unsaved changes; false when the user cancels, or
    /// chose Save and it was not saved.</summary>
    public static bool AskToSave(Window owner, Document document, Dataset table)
    {
        if (!document.WorkflowNeedsSaving) return true;
        return MessageBox.Show(owner, Loc.T("Your changes to the workflow are lost if you don’t save them."),
                Loc.T("Save the workflow?"), MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) switch
        {
            MessageBoxResult.Yes => Save(owner, document, table),
            MessageBoxResult.No => true,
            _ => false,
        };
    }

    private static void Warn(Window owner, string text, string title) =>
        MessageBox.Show(owner, text, Loc.T(title), MessageBoxButton.OK, MessageBoxImage.Warning);
}
