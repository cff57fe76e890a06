using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Licensing.Internal
{
    /// <summary>
    /// Dates on the wire and in the cache: ISO 8601 instants, read as UTC and written as UTC with a Z.
    /// </summary>
    internal sealed class FormatUtcDateConverter : JsonConverter<DateTime>
    {
        internal const string Format = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            DateTime.Parse(reader.GetString()!, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToUniversalTime().ToString(Format, CultureInfo.InvariantCulture));
    }
}
