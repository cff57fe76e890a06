using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Windows.Threading;

namespace StratumWin;

/// <summary>
/// One running copy per user. The first copy holds a named mutex for its whole session and
/// listens on a named pipe; a later copy hands its arguments over the pipe and exits. Arguments
/// that arrive before the session can open files wait in a queue until <see cref="DeliverTo"/>.
/// </summary>
internal static class SingleInstance
{
    private static readonly object Sync = new();
    private static Mutex? _mutex;
    private static CancellationTokenSource? _stop;
    private static Action<string[]>? _deliver;
    private static readonly Queue<string[]> Pending = new();

    /// <summary>Replaces the per-user name of the mutex and the pipe (tests).</summary>
    internal static string? NameOverride { get; set; }

    private static string Name => NameOverride
        ?? "StratumWin." + Environment.UserDomainName + "." + Environment.UserName;

    private static string MutexName => @"Local\" + Name;

    /// <summary>True when this copy became the primary one; false when another copy holds the
    /// session.</summary>
    public static bool TryAcquire()
    {
        var mutex = new Mutex(true, MutexName, out bool created);
        if (!created)
        {
            mutex.Dispose();
            return false;
        }
        _mutex = mutex;
        return true;
    }

    /// <summary>Hands <paramref name="args"/> (made absolute against this copy's folder) to the
    /// primary copy. A primary that does not answer in time gets nothing.</summary>
    public static void SendToPrimary(string[] args)
    {
        var paths = args.Select(Absolute).ToArray();
        try
        {
            using var client = new NamedPipeClientStream(".", Name, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            client.Connect(3000);
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(paths));
            client.Write(bytes, 0, bytes.Length);
            client.Flush();
        }
        catch (TimeoutException) { }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    private static string Absolute(string arg)
    {
        if (string.IsNullOrWhiteSpace(arg)) return arg;
        try { return Path.GetFullPath(arg); }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException) { return arg; }
    }

    /// <summary>Starts listening for later copies; what they send is handled on
    /// <paramref name="dispatcher"/>.</summary>
    public static void StartServer(Dispatcher dispatcher) =>
        Serve(work => dispatcher.BeginInvoke(work));

    /// <summary>Starts listening; <paramref name="post"/> runs each hand-off on the thread that
    /// opens files.</summary>
    internal static void Serve(Action<Action> post)
    {
        _stop = new CancellationTokenSource();
        var stop = _stop.Token;
        // The first pipe is open before this returns, so a copy started right after finds it.
        var first = NewServer();
        Task.Run(() => Listen(post, stop, first));
    }

    private static NamedPipeServerStream NewServer() =>
        new(Name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

    private static async Task Listen(Action<Action> post, CancellationToken stop, NamedPipeServerStream? first)
    {
        while (!stop.IsCancellationRequested)
        {
            try
            {
                string[] args;
                using (var server = first ?? NewServer())
                {
                    first = null;
                    await server.WaitForConnectionAsync(stop);
                    using var reader = new StreamReader(server, Encoding.UTF8);
                    args = JsonSerializer.Deserialize<string[]>(await reader.ReadToEndAsync(stop)) ?? [];
                }
                // The pipe that carried it is closed and the next one open before the hand-off
                // runs, so a copy it starts is read by that next pipe and not lost in this one.
                first = NewServer();
                post(() => Deliver(args));
            }
            catch (OperationCanceledException) { return; }
            // A broken or garbled hand-off is dropped; the server keeps listening.
            catch (IOException) { }
            catch (JsonException) { }
        }
        first?.Dispose();
    }

    /// <summary>From now on arguments go to <paramref name="open"/>; those that arrived earlier
    /// are handed over first, in order.</summary>
    public static void DeliverTo(Action<string[]> open)
    {
        string[][] queued;
        lock (Sync)
        {
            _deliver = open;
            queued = Pending.ToArray();
            Pending.Clear();
        }
        foreach (var args in queued) open(args);
    }

    private static void Deliver(string[] args)
    {
        Action<string[]>? open;
        lock (Sync)
        {
            open = _deliver;
            if (open is null) Pending.Enqueue(args);
        }
        open?.Invoke(args);
    }

    /// <summary>Stops listening and gives up the mutex, so a new copy can become the primary.</summary>
    public static void Release()
    {
        _stop?.Cancel();
        _stop = null;
        lock (Sync)
        {
            _deliver = null;
            Pending.Clear();
        }
        if (_mutex is null) return;
        try { _mutex.ReleaseMutex(); }
        catch (ApplicationException) { }
        _mutex.Dispose();
        _mutex = null;
    }
}
