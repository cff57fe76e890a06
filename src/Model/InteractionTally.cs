using System;
using System.Collections.Generic;

namespace StratumWin.Model
{
    /// <summary>
    /// The feedback collector's interaction counter: plain in-memory counters with one reset
    /// point. Records which commands were reachable during analysis sessions; records nothing
    /// about any value, text, cell, or file.
    /// </summary>
    public sealed class InteractionTally
    {
        /// <summary>
        /// A length cap for detail strings.
        /// </summary>
        public const int MaxDetailLength = 120;

        public int Clicks { get; private set; }
        // Wheel gestures, not notches: a smooth-scrolling touchpad emits many wheel events across
        // one burst, so a per-notch count overstates one gesture. One unbroken burst = one scroll
        // action.
        /// <summary>A wheel pause longer than this ends a burst — "scrolling happened", not
        /// a notch count.</summary>
        public const double ScrollGestureGapSeconds = 0.3;

        /// <summary>
        /// Time of the last wheel event, used with ScrollGestureGapSeconds to decide whether a new
        /// event starts a burst; null until the first one.
        /// </summary>
        private System.DateTime? _lastScrollAt;

        public int Scrolls { get; private set; }
        public int Keys { get; private set; }
        public IReadOnlyDictionary<string, int> Targets => _targets;

        private readonly Dictionary<string, int> _targets = new(StringComparer.Ordinal);

        /// <summary>New post-deploy period — same counter, fresh window.</summary>
        public void StartNextPeriod()
        {
            // The counters and targets reset, but the last scroll time is kept, so a burst
            // spanning the reset continues rather than counting anew.
            Clicks = 0;
            Scrolls = 0;
            Keys = 0;
            _targets.Clear();
        }

        /// <summary>
        /// A click target is an enumerated command/control ID <i>only</i>, and nothing more: 1–48
        /// of <c>[A-Za-z0-9._-]</c>.
        ///
        /// ASCII-only: <see cref="char.IsLetterOrDigit"/> is Unicode, so characters at or above
        /// 128 are refused before it is consulted.
        /// </summary>
        public static bool IsVocabulary(string s)
        {
            // Rejects the empty string and anything over 48 characters before scanning; a null
            // argument would throw here.
            if (s.Length is 0 or > 48) return false;
            // Fail on the first character outside ASCII letters, digits, '.', '_' and '-'; for
            // example "run.model-2" passes and "café" fails.
            foreach (char c in s)
                if (c >= 128 || (!char.IsLetterOrDigit(c) && c != '.' && c != '_' && c != '-'))
                    return false;
            return true;
        }
    }
}
