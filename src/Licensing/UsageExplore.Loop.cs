namespace StratumWin.Licensing;

// Noting, the background upload loop, flushing and stopping.
internal sealed partial class UsageExplore
{
    /// <summary>
    /// Buffers one event (the oldest is dropped past <see cref="MaxBuffered"/>) and starts the loop;
    /// a priority event is sent at the next turn without waiting out the period. Nothing is noted
    /// while <see cref="Enabled"/> is off.
    /// </summary>
    public void Note(ExploreEvent e, string? subject = null, double? elapsedMs = null)
    {
        if (!Enabled.IsOn) return;
        var code = ExploreEventCodes.EventCode(e);
        bool priority = PriorityCodes.Contains(code);
        lock (_gate)
        {
            if (_buffer.Count >= MaxBuffered) _buffer.RemoveAt(0);
            _buffer.Add((code, subject, elapsedMs));
            if (priority) _immediate = true;
        }
        Start(null, priority);
    }

    /// <summary>
    /// Waits a period (none after a priority event; doubled per consecutive failure up to
    /// <see cref="MaxBackoffSeconds"/>), then sends what is buffered, until stopped.
    /// </summary>
    private async Task RunAsync(double period, CancellationTokenSource cts)
    {
        while (!cts.IsCancellationRequested)
        {
            double wait;
            lock (_gate)
            {
                wait = _immediate ? 0 : Math.Min(MaxBackoffSeconds, period * Math.Pow(2, _failures));
                _immediate = false;
            }
            try { await _delay(TimeSpan.FromSeconds(wait), cts.Token); }
            catch (OperationCanceledException) { return; }
            await FlushAsync();
        }
    }

    /// <summary>
    /// Sends up to <see cref="MaxBatchSize"/> buffered events. A failed send puts them back at the
    /// front (within <see cref="MaxBuffered"/>) and counts a failure; nothing is sent before the
    /// installation id is known. True when nothing is left unsent from this batch.
    /// </summary>
    public async Task<bool> FlushAsync()
    {
        List<(string Event, string? Subject, double? ElapsedMs)> batch;
        string? id;
        lock (_gate)
        {
            id = _installationId;
            if (id is null || _buffer.Count == 0) return _buffer.Count == 0;
            batch = _buffer.GetRange(0, Math.Min(MaxBatchSize, _buffer.Count));
            _buffer.RemoveRange(0, batch.Count);
        }
        bool sent;
        try { sent = await _send(id, batch); }
        catch (Exception) { sent = false; }
        lock (_gate)
        {
            if (sent)
            {
                _failures = 0;
                return true;
            }
            _failures++;
            _buffer.InsertRange(0, batch.Take(MaxBuffered - Math.Min(MaxBuffered, _buffer.Count)));
            return false;
        }
    }

    /// <summary>Stops the loop; buffered events stay for a later flush.</summary>
    public void Stop()
    {
        _loop?.Cancel();
        _loop = null;
    }
}
