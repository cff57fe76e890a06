/*
 * Turns a JSON subscription object into a SubscriptionInfo by buffering the value as a
 * JsonDocument and reading each field by its kind. A field of any other kind counts as absent, and
 * a root that is not an object gives all defaults.
 */
using System;
using System.Globalization;
using System.Text.Json;

namespace StratumWin.Licensing.Internal
{
    internal sealed partial class SubscriptionInfoConverter
    {
        /// <summary>
        /// Reads <c>{ status, current_period_end, cancel_at_period_end }</c>; an absent or null field
        /// reads as null, null and false.
        /// </summary>
        public override SubscriptionInfo Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;
            string? status = Field(root, "status") is { ValueKind: JsonValueKind.String } s ? s.GetString() : null;
            // A time without an offset is taken as UTC, and one with an offset is converted to
            // UTC. Text that does not parse as a date throws.
            DateTime? periodEnd = Field(root, "current_period_end") is { ValueKind: JsonValueKind.String } e
                ? DateTime.Parse(e.GetString()!, CultureInfo.InvariantCulture,
                    DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal)
                : null;
            // Only a literal JSON true sets the flag; "true" as a string or 1 reads false.
            bool cancel = Field(root, "cancel_at_period_end") is { ValueKind: JsonValueKind.True };
            return new SubscriptionInfo(status, periodEnd, cancel);
        }

        private static JsonElement? Field(JsonElement obj, string name) =>
            obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(name, out var v) ? v : null;
    }
}
