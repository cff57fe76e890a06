using System;

namespace StratumWin.Model;

/// <summary>
/// The live-preview pipeline for a preference edit (#134). persist + engine stay
/// synchronous; the repaint waits for the CONTROL to settle — a slider drag's flags travel
/// together — and names the whole edit's scope. framework-free: the timer is the model's
/// <see cref="SettleCoalescer"/>, so the coalescing is tested headless on exactly the seam
/// the app ships.
/// </summary>
public sealed class PreferenceEditPipeline
{
    private readonly Action _persist;
    private readonly Action _applyToEngine;
    private readonly Action<PreferenceScope> _repaint;
    private readonly SettleCoalescer _coalescer;
    /// <summary>
    /// Accumulated scope flags since the last repaint; drag events with different scopes merge into
    /// one repaint naming all of them.
    /// </summary>
    private PreferenceScope _pending;

    public PreferenceEditPipeline(Action persist, Action applyToEngine, Action<PreferenceScope> repaint,
        ISettleScheduler scheduler, TimeSpan settle)
    {
        _persist       = persist       ?? throw new ArgumentNullException(nameof(persist));
        _applyToEngine = applyToEngine ?? throw new ArgumentNullException(nameof(applyToEngine));
        _repaint       = repaint       ?? throw new ArgumentNullException(nameof(repaint));
        _coalescer     = new SettleCoalescer(scheduler, settle);
    }

    /// <summary>The scopes edited since the last repaint ran — what the settle will ask for.</summary>
    public PreferenceScope PendingScope => _pending;

    /// <summary>Persist and apply a preference change now; the repaint coalesces.</summary>
    /// <param name="incidental">From a slider's feel: the events keep coming, so the repaint awaits the settle.
    /// false — a click, a pick, a reset — repaints on its own, synchronously.</param>
    public void Edit(PreferenceScope scope, bool incidental)
    {
        // Persist and engine apply run on every edit, settled or not; only the repaint is
        // coalesced.
        _persist();
        _applyToEngine();
        // OR-ing in before dispatching means a deliberate edit also repaints scopes left pending
        // by an earlier incidental edit.
        _pending |= scope;
        if (incidental)
            _coalescer.Incidental(Repaint);
        else
            _coalescer.Deliberate(Repaint);
    }

    /// <summary>A pending settle repaint must land before anything that would discard its state — session switch, project close.</summary>
    public void Flush() => _coalescer.Flush();

    private void Repaint()
    {
        var scope = _pending;
        // Reset before calling out, so a repaint callback that edits again starts a new scope set.
        _pending = PreferenceScope.None;
        if (scope != PreferenceScope.None)
            _repaint(scope);
    }
}
