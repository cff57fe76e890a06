using System;

namespace StratumWin.Model;

/// <summary>
/// Two kinds of caller use this:
///
/// <para><b>Incidental</b> actions — a second menu click, the second click of a
/// double-click on a region — restart the settle timer; <c>action</c> becomes the single
/// pending fire. Only the last queued action runs once the timer fires.</para>
///
/// <para><b>Deliberate</b> actions — Reset, applying a preset, clearing the workspace, a
/// one-shot chip pick — bypass the settle: cancel any pending fire, clear it (the
/// deliberate repaint is the latest word), and run the action synchronously. Waiting
/// for a redraw on a reset control would just feel like lag.</para>
/// </summary>
public sealed class SettleCoalescer
{
    /// <summary>
    /// Holds at most one pending action; a newer Incidental replaces it, so earlier queued actions
    /// never run.
    /// </summary>
    private readonly ISettleScheduler _scheduler;
    private readonly TimeSpan _settle;
    private Action? _pending;

    /// <summary>How many actions actually ran, and whether one is still pending.</summary>
    public int RunCount { get; private set; }
    public bool HasPendingSettle => _pending is not null;

    public SettleCoalescer(ISettleScheduler scheduler, TimeSpan settle)
    {
        _scheduler = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
        _settle = settle;
    }

    /// <summary>Settles after <paramref name="settleMilliseconds"/> on the current dispatcher.</summary>
    public SettleCoalescer(int settleMilliseconds)
        : this(new DispatcherSettleScheduler(), TimeSpan.FromMilliseconds(settleMilliseconds))
    {
    }

    /// <summary>Run a deliberate action now. Clears any pending settle (its repaint is the
    /// latest word) and bypasses the timer.</summary>
    public void Deliberate(Action action)
    {
        // Cancels the timer before clearing the pending action, so a timer already queued finds
        // nothing to run and RunCount rises once.
        _scheduler.Cancel();
        _pending = null;
        RunCount++;
        action();
    }

    /// <summary>Queue an incidental action to run once the screen settles. A second click
    /// inside the settle window replaces the queued one — only the last click's redraw
    /// runs.</summary>
    public void Incidental(Action action)
    {
        // Restart pushes the deadline out on every call; a steady stream of incidental actions
        // keeps postponing the fire until they pause for the settle span.
        _pending = action;
        _scheduler.Restart(_settle, Fire);
    }

    /// <summary>Run a pending settle action now if one is queued. Close-time callers use
    /// this so the settle lands before disposal tears down the chart pipeline.</summary>
    public void Flush()
    {
        // With nothing pending the scheduler is left alone, so Flush never cancels an unrelated
        // timer.
        if (_pending is null) return;
        _scheduler.Cancel();
        Fire();
    }

    /// <summary>Drop a pending settle action. No-op if none is pending.</summary>
    public void Cancel()
    {
        _scheduler.Cancel();
        _pending = null;
    }

    /// <summary>Run the pending action, clear the queue.</summary>
    private void Fire()
    {
        // Clears before running, so an action that queues another Incidental sets a fresh pending
        // entry that survives this fire.
        var a = _pending;
        _pending = null;
        if (a is null) return;
        RunCount++;
        a();
    }
}
