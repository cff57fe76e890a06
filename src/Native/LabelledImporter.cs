using System;

namespace StratumWin.Native {
    /// The Labelled csv/tsv import: a native dataset handle through the
    /// C ABI.
    public static class LabelledImporter {
        public static bool Handles(string path)
            => StratumNative.ImportHandlesLabelled(path) != 0;

        /// Reads the file through the engine's Labelled importer. Throws
        /// when the format cannot be decoded.
        public static Dataset Import(string path, string name,
                ImportProgress? progress = null) {
            // Without a progress object the plain export runs, so there is no cancel or progress
            // reporting.
            IntPtr handle = progress is null
                ? StratumNative.ImportLabelled(path, name)
                : StratumNative.ImportLabelledWithProgress(
                    path, name, progress.Handle);
            // A zero handle signals a failed import; the engine's last error is preferred over the
            // generic localized text.
            if (handle == IntPtr.Zero) {
                throw new System.IO.IOException(
                    StratumNative.LastError() ?? Loc.T("This file could not be read."));
            }
            // The dataset takes over the native handle from here on.
            return Dataset.FromHandle(handle);
        }
    }
}
