/*
 * Runs async work on a captured SynchronizationContext. It calls the work directly when already on
 * that context or when no context was captured. Otherwise it posts the work and passes its
 * completion or failure back through a TaskCompletionSource.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace StratumWin.Licensing;

public sealed class UiAffinity(SynchronizationContext? context)
{
    readonly SynchronizationContext? _context = context;

    public bool IsCurrent => _context is null || SynchronizationContext.Current == _context;

    /// <summary>
    /// Runs <paramref name="work"/> on the UI side, synchronously when already there.
    /// </summary>
    public Task Run(Func<Task> work)
    {
        if (IsCurrent) return work();
        TaskCompletionSource completion = new();
        // The posted lambda is async void, so the catch moves every exception from work into the
        // returned task instead of letting it reach the context.
        _context!.Post(async _ =>
        {
            try
            {
                await work().ConfigureAwait(false);
                completion.SetResult();
            }
            catch (Exception error)
            {
                completion.SetException(error);
            }
        }, null);

        return completion.Task;
    }
}
