/*
 * Runs asynchronous work on a captured synchronization context. It calls the work directly when
 * already on that context or when none was given. Otherwise it posts the work and returns a task
 * that mirrors its outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace StratumWin.Licensing;

public sealed class UiAffinity
{
	private readonly SynchronizationContext? _context;

	public bool IsCurrent
	{
		get
		{
			SynchronizationContext? context = _context;
			if (context != null)
			{
				return SynchronizationContext.Current == context;
			}
			return true;
		}
	}

	public UiAffinity(SynchronizationContext? context)
	{
		_context = context;
	}

	public Task Run(Func<Task> work)
	{
		if (IsCurrent)
		{
			return work();
		}
		TaskCompletionSource taskCompletionSource = new TaskCompletionSource();
		// Completion, or any exception from the posted work, is forwarded to the returned task.
		_context.Post(async delegate
		{
			try
			{
				await work().ConfigureAwait(continueOnCapturedContext: true);
				taskCompletionSource.SetResult();
			}
			catch (Exception exception)
			{
				taskCompletionSource.SetException(exception);
			}
		}, null);
		return taskCompletionSource.Task;
	}
}
