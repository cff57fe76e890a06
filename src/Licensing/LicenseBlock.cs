using System;

namespace StratumWin.Licensing
{
    // A readonly, value-equal description of WHY run-mode is blocked. Kind, Message, the
    // optional dates and the edition all take part in equality, so two blocks over the same
    // reason with the same dates and edition are equal.
    public sealed class LicenseBlock : IEquatable<LicenseBlock>
    {
        private readonly DateTime? _coveredThrough;
        private readonly DateTime? _buildReleased;
        private readonly LicenseEdition _edition;

        public LicenseBlock.BlockKind Kind { get; }

        public string Message { get; }

        public DateTime? CoveredThrough => _coveredThrough;

        public DateTime? BuildReleased => _buildReleased;

        public LicenseEdition Edition => _edition;

        /// <summary>
        /// Dates default to null and the edition to Unknown, so callers pass only what the reason
        /// needs.
        /// </summary>
        public LicenseBlock(LicenseBlock.BlockKind kind, string message, DateTime? coveredThrough = null, DateTime? buildReleased = null, LicenseEdition edition = LicenseEdition.Unknown)
        {
            Kind = kind;
            Message = message;
            _coveredThrough = coveredThrough;
            _buildReleased = buildReleased;
            _edition = edition;
        }

        /// <summary>
        /// Message compares with string ==, which is ordinal and case-sensitive; nullable dates
        /// compare equal only when both are null or both hold the same value.
        /// </summary>
        public bool Equals(LicenseBlock? other) =>
            other is not null
            && Kind == other.Kind
            && Message == other.Message
            && CoveredThrough == other.CoveredThrough
            && BuildReleased == other.BuildReleased
            && Edition == other.Edition;

        public override bool Equals(object? obj) => Equals(obj as LicenseBlock);

        /// <summary>
        /// Hash uses exactly the five fields Equals compares; a field added to one must be added to
        /// the other.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Kind, Message, CoveredThrough, BuildReleased, Edition);

        public enum BlockKind
        {
            Expired,
            Suspended,
            Revoked,
            Superseded,
            Invalid,
            UpdateRequired,
            Offline,
            UpdatesExpired,
            CredentialUnreadable,
            ClockSkew,
            DamagedInstall,
        }
    }
}
