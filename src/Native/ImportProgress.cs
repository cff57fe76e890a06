using System;
using System.Threading;

namespace StratumWin.Native {
    /// The engine's cancel + progress contract for the Labelled import.
    /// `StratumWin.Native` carries no WPF dependency — callers
    /// Dispatcher-hop themselves.
    public sealed class ImportProgress : IDisposable {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// The native progress object is created with the instance and owned by it until Dispose
        /// frees it.
        /// </summary>
        private IntPtr _handle = StratumNative.ImportProgressNew();

        public IntPtr Handle => _handle;
        public CancellationToken Token => _cancel.Token;
        public void Cancel() {
            _cancel.Cancel();
            // The managed token is cancelled first, so callers watching Token stop even before the
            // engine notices its own cancel flag.
            StratumNative.ImportProgressCancel(_handle);
        }
        /// Aim the remaining fraction at [lower, upper] (nested phases).
        public void SetSpan(double lower, double upper)
            => StratumNative.ImportProgressSetSpan(_handle, lower, upper);
        public void Dispose() {
            // Exchange makes Dispose idempotent: a second call sees a zero handle and never frees
            // the native object twice.
            IntPtr h = Interlocked.Exchange(ref _handle, IntPtr.Zero);
            if (h != IntPtr.Zero) StratumNative.ImportProgressFree(h);
            _cancel.Dispose();
        }
    }
}
