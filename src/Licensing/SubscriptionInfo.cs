/*
 * Holds an immutable subscription snapshot and derives whether it renews; writing it to JSON
 * throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Licensing
{
    [JsonConverter(typeof(Internal.SubscriptionInfoConverter))]
    public sealed class SubscriptionInfo
    {
        public string Status { get; }
        private readonly DateTime? currentPeriodEnd;
        public DateTime? CurrentPeriodEnd => currentPeriodEnd;
        public bool CancelAtPeriodEnd { get; }

        public SubscriptionInfo(string status, DateTime? currentPeriodEnd, bool cancelAtPeriodEnd)
        {
            Status = status;
            this.currentPeriodEnd = currentPeriodEnd;
            CancelAtPeriodEnd = cancelAtPeriodEnd;
        }

        /// <summary>
        /// False whenever CancelAtPeriodEnd is set. Otherwise it is false if Status, with null
        /// replaced by a helper value, ordinally matches one of three helper values.
        /// </summary>
        public bool Renews => !CancelAtPeriodEnd && !new[] { ie.bmd.EN(), ie.bmd.En(), ie.bmd.EO() }
            .Contains(Status ?? ie.bmd.av());
    }
}

namespace StratumWin.Licensing.Internal
{
    internal sealed partial class SubscriptionInfoConverter : JsonConverter<SubscriptionInfo>
    {
        /// <summary>
        /// Serializing a SubscriptionInfo through this converter always fails.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, SubscriptionInfo value, JsonSerializerOptions options)
            => throw new NotSupportedException(ie.bmd.EQ());
    }
}
