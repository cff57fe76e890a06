using System;
using System.Threading.Tasks;

namespace StratumWin.Licensing;

public sealed partial class LicenseAccountPanel
{
    /// <summary>Looks up the newest release covered through <paramref name="until"/>; the row appears when it lands.</summary>
    private async void LoadLatestVersion(DateTime until)
    {
        try
        {
            _latest = await AppcastLookup.LatestAsync(until);
        }
        catch (Exception)
        {
            _latest = null;
        }
        Render();
    }

    /// <summary>Runs one account action with the buttons disabled, then shows its outcome.</summary>
    private async Task RunActionAsync(Func<Task> action)
    {
        _working = true;
        Render();
        try
        {
            await action();
            _working = false;
            ShowSuccess(Loc.T("Done."));
        }
        catch (Exception error)
        {
            _working = false;
            ShowMessage(error.Message, true);
        }
    }
}
