using System.Linq;
using System.Windows;

namespace StratumWin.Licensing;

/// <summary>The local AI runtime's questions and messages to the person.</summary>
public static class RuntimeSetup
{
    /// <summary>No local model server answers.</summary>
    public static string NotRunningMessage =>
        Loc.T("The local AI runtime is not running. Start it, or set its address in Preferences ▸ Ask Stratum.");

    /// <summary>Shown while a download runs before any file progress is known.</summary>
    public static string AiRuntimeProgressMessage => Loc.T("Downloading the AI runtime…");

    /// <summary>Asks a yes-or-no question on the UI thread, over the active window; true for Yes. False
    /// when there is no UI (for example during shutdown).</summary>
    public static Task<bool> ConfirmAsync(string message, string title)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.HasShutdownStarted) return Task.FromResult(false);
        return dispatcher.InvokeAsync(() =>
        {
            var owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            var result = owner is null
                ? MessageBox.Show(Loc.T(message), Loc.T(title), MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(owner, Loc.T(message), Loc.T(title), MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }).Task;
    }
}
