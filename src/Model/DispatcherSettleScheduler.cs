/*
 * Debounces a callback on the WPF dispatcher with one lazily created timer: each Restart replaces
 * the stored action and restarts the countdown, so only the latest action runs, once, after its
 * interval.
 */
using System;
using System.Windows.Threading;

namespace StratumWin.Model;

// Production ISettleScheduler: one DispatcherTimer, restarted on each Restart call.
public sealed class DispatcherSettleScheduler : ISettleScheduler
{
    private readonly DispatcherPriority _priority;
    private DispatcherTimer? _timer;
    private Action? _fire;

    public DispatcherSettleScheduler(DispatcherPriority priority = DispatcherPriority.Background)
    {
        _priority = priority;
    }

    public void Restart(TimeSpan interval, Action fire)
    {
        _fire = fire;
        if (_timer is null)
        {
            _timer = new DispatcherTimer(_priority);
            // Stopping first makes each Restart fire at most once, and _fire is read at tick time
            // so Cancel can drop it.
            _timer.Tick += (_, _) => { _timer.Stop(); _fire?.Invoke(); };
        }
        _timer.Stop();
        _timer.Interval = interval;
        _timer.Start();
    }

    public void Cancel()
    {
        _timer?.Stop();
        _fire = null;
    }
}
