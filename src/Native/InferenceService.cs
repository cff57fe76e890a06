namespace StratumWin.Native;

/// <summary>The local inference service: a separate host program that would serve the embedded AI
/// runtime on the loopback. None ships with this program and none is built here; the Ask panel talks
/// to a model server at the address the preferences give.</summary>
public static class InferenceService
{
    /// <summary>The loopback port a hosted service serves on; 0, as no service is hosted here.</summary>
    public const int Port = 0;

    /// <summary>The model tag for a size the host reports as loaded; null, as no host reports one.</summary>
    public static string? ModelSize(int size) => null;
}

/// <summary>Starts and watches the inference service's host program. No host program ships with this
/// one, so there is never one to start, query or stop.</summary>
public static class InferenceServiceLauncher
{
    /// <summary>Whether a host program ships beside this one: never here.</summary>
    public static bool HostsExecutable() => false;

    /// <summary>Whether a host this program started is running: never here.</summary>
    public static bool IsRunning => false;

    /// <summary>The size of the model the host has loaded; null when none is known.</summary>
    public static int? ActiveModel() => null;

    /// <summary>The host's model download progress; a failure with no detail, since no backend answers.</summary>
    public static StratumResult<string?> PullStatus() => new StratumResult<string?>.Failure(null);

    /// <summary>Stops a host this program started; there is none.</summary>
    public static void Stop() { }
}
