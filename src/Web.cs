namespace StratumWin;

/// <summary>Opens web pages and mail links in the user's default program.</summary>
internal static class Web
{
    /// <summary>Hands <paramref name="url"/> to the shell; a shell that cannot start it is ignored.</summary>
    public static void Open(string url)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception) { }
    }
}
