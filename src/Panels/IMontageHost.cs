using StratumWin.Native;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using Microsoft.Win32;
using StratumWin.Controls;

namespace StratumWin.Panels;

/// <summary>
/// The pane's host surface - what <see cref="MontageController"/> needs back from
/// whatever is showing a montage, the window or the dialog.
/// </summary>
public interface IMontageHost
{
    /// <summary>
    /// Preferred aspect, as used by the chart layout calls.
    /// </summary>
    string PrefAspect { get; }

    /// <summary>A card's body, opening it if it is not open yet.</summary>
    FrameworkElement PaneContent(string cardId);

    /// <summary>
    /// The title for a card id.
    /// </summary>
    string CardTitle(string cardId);

    /// <summary>Whether one pane's card is entitled.</summary>
    bool PaneEntitled(string cardId);

    /// <summary>
    /// Raises changes when the card title changes.
    /// </summary>
    INotifyPropertyChanged CardTitleSource(string cardId);
    /// <summary>
    /// Called when the panes of the montage change.
    /// </summary>
    void MembershipChanged(string montageId);
    void DeleteCard(string cardId);
    /// <summary>
    /// source is the element the drag starts from.
    /// </summary>
    void BeginPaneDrag(string montageId, string paneId, string cardId,
        DependencyObject source);

    void RerunWorkflow(WorkflowLastRunRow run);
    void WorkflowAnswered();
    void ExportMontage();
    /// <summary>
    /// True while a workflow pane is shown.
    /// </summary>
    bool WorkflowPaneOpen { get; }
    /// <summary>
    /// values maps names to string values for the function.
    /// </summary>
    void RunMontageFunction(string montageId, string function, string label,
        Dictionary<string, string> values);
}
