using System;

namespace StratumWin.Model
{
    /// <summary>
    /// The C-string boundary's single normalisation point: a native return that arrived as NULL or
    /// with an embedded NUL arrives here as a value .NET can hold without exception.
    /// </summary>
    public static class NativeText
    {
        /// <summary>The Unicode replacement character — where an embedded NUL that cannot be removed
        /// without disturbing a parse gets put.</summary>
        public const char Replacement = '\uFFFD';

        /// <summary>
        /// Makes a native string safe to hand back across the boundary. NULL becomes "" (a string
        /// and an empty one mean the same thing in every caller); an embedded NUL becomes U+FFFD.
        ///
        /// The replacement has to be chosen by whoever is calling, because some engine paths carve
        /// the line at the first NUL — the getter then reads as malformed and speaks its own
        /// usage hint. So this is for values that may be shown or asserted verbatim, and callers
        /// whose parse is NUL-tolerant strip instead.
        /// </summary>
        public static string NulFree(string s)
        {
            // Null becomes ""; an empty string is returned unchanged.
            if (string.IsNullOrEmpty(s)) return s ?? "";
            // Each NUL is replaced in place rather than removed, so the string length is
            // preserved; strings without NUL are returned as the same instance.
            return s.IndexOf('\0') >= 0 ? s.Replace('\0', Replacement) : s;
        }
    }
}
