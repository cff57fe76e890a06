using System;

namespace StratumWin.Model
{
    /// <summary>
    /// What gates the launch screen's "the current thing changed" notification — i.e. writing the
    /// now-value to disk — when a field's value change and its panel's structural change are not
    /// atomic. Those writes go through the SourceChanged event; a write to chosen.json fires
    /// FileSystemWatcher, which re-reads the file and re-renders the panel mid-edit.
    ///
    /// Suppression is the only scale-stable rule, hence the stored, closure-only gate, and a
    /// first-build latch.
    /// </summary>
    public sealed class PanelChangeGate
    {
        bool _builtOnce;
        int _suppressDepth;
        public bool Suppressed => _suppressDepth > 0;

        /// <summary>Whether anything has rendered through this gate yet.</summary>
        public bool HasRendered => _builtOnce;

        public bool ShouldRaise() => !Suppressed;

        /// <summary>
        /// Gates a structural rebuild's value capture — so the very first rebuild assigns the
        /// persisted value with no write at all.
        /// </summary>
        public bool ShouldRaiseOnRebuild()
        {
            // The first rebuild only sets the latch and never raises, even when not suppressed;
            // every later one follows the suppression depth.
            if (!_builtOnce) { _builtOnce = true; return false; }
            return !Suppressed;
        }

        /// <summary>Synchronous on the UI thread; the depth is restored in a `finally`.</summary>
        public void RunSuppressed(Action body)
        {
            // A depth counter rather than a flag, so nested RunSuppressed calls keep the gate
            // closed until the outermost one finishes.
            _suppressDepth++;
            try { body(); }
            finally { _suppressDepth--; }
        }
    }
}
