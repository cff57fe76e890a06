/*
 * Serializes an enum as a string by looking each value up in a table of wire names.
 */
using System;
using System.Collections.Generic;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Licensing.Internal
{
    // Encodes a C# enum as the server's wire string.
    internal sealed partial class EnumMapConverter<T0> : JsonConverter<T0> where T0 : struct, Enum
    {
        private readonly Dictionary<string, T0> byWire;
        private readonly Dictionary<T0, string> toWire;
        private readonly T0 unknownValue;

        /// <summary>
        /// Values with no entry in toWire fall back to the enum member name from ToString.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, T0 value, JsonSerializerOptions options) =>
            writer.WriteStringValue(toWire.TryGetValue(value, out var s) ? s : value.ToString());
    }
}
