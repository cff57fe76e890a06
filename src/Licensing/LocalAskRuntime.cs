using StratumWin.Native;

namespace StratumWin.Licensing;

/// <summary>The embedded AI runtime the local answerer uses when the preferences name no chat address:
/// the engine's local chat address and model. Its host program is the inference service's, which
/// <see cref="InferenceServiceLauncher"/> starts and stops.</summary>
public sealed class LocalAskRuntime
{
    /// <summary>The one runtime of the process.</summary>
    public static LocalAskRuntime Shared { get; } = new();

    /// <summary>The runtime's model server.</summary>
    public Uri OllamaEndpoint => new(EngineConstants.Ask.LocalChatURL);

    /// <summary>The model the runtime serves.</summary>
    public string Model => EngineConstants.Ask.LocalModel;

    /// <summary>Whether the host this program started is running.</summary>
    public bool IsRunning => InferenceServiceLauncher.IsRunning;

    /// <summary>Stops the host this program started, if any (at exit).</summary>
    public void Stop() => InferenceServiceLauncher.Stop();
}
