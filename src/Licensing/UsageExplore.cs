/*
 * Buffers usage events under a lock. Each event is an event code with an optional subject and an
 * optional elapsed time in milliseconds. The events are handed to an injected send function that
 * reports success as a bool. Start launches RunAsync once on the thread pool, and the token source
 * stored in _loop marks that loop as running.
 */
using System.Collections.Concurrent;

namespace StratumWin.Licensing;

/// <summary>Client-side usage telemetry. Events are buffered and uploaded in the background.</summary>
internal sealed partial class UsageExplore
{
    /// <summary>
    /// Guards _installationId in SetInstallationId.
    /// </summary>
    private readonly object _gate = new();
    private readonly List<(string Event, string? Subject, double? ElapsedMs)> _buffer = new();
    private readonly Func<string, IReadOnlyList<(string Event, string? Subject, double? ElapsedMs)>, Task<bool>> _send;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly double _periodSeconds;
    private const int MaxBatchSize = 24;
    internal const double LongPeriodSeconds = 120.0;

    private bool _immediate = false;

    private const int MaxBuffered = 200;

    public static bool HasReservedPrefix(ExploreEvent v) =>
        ExploreEventCodes.EventCode(v).StartsWith(ie.bmd.CW(), StringComparison.Ordinal);
    private string? _installationId;
    private CancellationTokenSource? _loop;
    private const double MaxBackoffSeconds = 300.0;
    private int _failures;

    /// <summary>
    /// Both reads and writes take a private lock, so a value set on one thread is seen by reads on
    /// another. The flag starts off.
    /// </summary>
    public sealed class Toggle
    {
        private readonly object _lock = new();
        private bool _on;
        public bool IsOn { get { lock (_lock) { return _on; } } }
        public void Set(bool v) { lock (_lock) { _on = v; } }
    }

    public readonly Toggle Enabled = new();
    private static readonly HashSet<string> PriorityCodes = new() { ie.bmd.br(), ie.bmd.Ca(), ie.bmd.Cd(), ie.bmd.CG() };

    /// <summary>
    /// Sends through api.ExploreTelemetry.
    /// </summary>
    public UsageExplore(LicensingApiClient api, double periodSeconds = 8.0) : this(api.ExploreTelemetry, periodSeconds) { }

    internal UsageExplore(
        Func<string, IReadOnlyList<(string Event, string? Subject, double? ElapsedMs)>, Task<bool>> send,
        double periodSeconds = 8.0,
         Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _send = send;
        _periodSeconds = periodSeconds;
        // Tests can pass their own delay in place of Task.Delay.
        _delay = delay ?? ((t, ct) => Task.Delay(t, ct));
    }

    public void SetInstallationId(string? v)
    {
        lock (_gate) { _installationId = v; }
    }

    private void Start(double? v = null, bool w = false)
    {
        // While _loop is set, calling Start again does nothing.
        if (_loop != null) return;
        // Start(LongPeriodSeconds) runs the loop every 120 seconds instead of the default 8.
        var period = v ?? _periodSeconds;
        var cts = new CancellationTokenSource();
        _loop = cts;
        // Set before the task is queued, so RunAsync reads the requested value.
        _immediate = w;
        _ = Task.Run(() => RunAsync(period, cts));
    }
}
