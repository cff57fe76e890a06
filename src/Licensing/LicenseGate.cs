/*
 * Represents the gate as a small set of value-equal cases. The private constructor means instances
 * come only from the six factory methods, one per GateKind, and only Blocked attaches a
 * LicenseBlock. Equality compares Kind together with the block's own value equality, so two
 * Blocked gates over equal blocks are equal, and gates of any other kind are equal whenever their
 * kinds match.
 */
using System;

namespace StratumWin.Licensing
{
    // The license gate: the single thing the app shell asks whether to render data or the
    // licensing surface.
    public sealed class LicenseGate : IEquatable<LicenseGate>
    {
        private readonly LicenseBlock? _block;

        public LicenseGate.GateKind Kind { get; }

        // Non-null exactly when Kind == Blocked.
        public LicenseBlock? Block => _block;

        private LicenseGate(LicenseGate.GateKind kind, LicenseBlock? block)
        {
            Kind = kind;
            _block = block;
        }

        public static LicenseGate Checking() => new LicenseGate(LicenseGate.GateKind.Checking, null);

        public static LicenseGate NeedsActivation() => new LicenseGate(LicenseGate.GateKind.NeedsActivation, null);

        public static LicenseGate Exploring() => new LicenseGate(LicenseGate.GateKind.Exploring, null);

        public static LicenseGate NeedsEula() => new LicenseGate(LicenseGate.GateKind.NeedsEula, null);

        public static LicenseGate Licensed() => new LicenseGate(LicenseGate.GateKind.Licensed, null);

        public static LicenseGate Blocked(LicenseBlock block) => new LicenseGate(LicenseGate.GateKind.Blocked, block);

        /// <summary>
        /// The two-argument Equals is object.Equals, which treats two null blocks as equal and
        /// otherwise defers to LicenseBlock.Equals.
        /// </summary>
        public bool Equals(LicenseGate? other) =>
            other is not null && Kind == other.Kind && Equals(Block, other.Block);

        public override bool Equals(object? obj) => Equals(obj as LicenseGate);

        /// <summary>
        /// The hash combines the same two values Equals compares, so equal gates hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Kind, Block);

        public enum GateKind
        {
            Checking,
            NeedsActivation,
            Exploring,
            NeedsEula,
            Licensed,
            Blocked,
        }
    }
}
