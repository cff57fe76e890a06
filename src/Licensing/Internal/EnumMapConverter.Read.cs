using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StratumWin.Licensing.Internal
{
    internal sealed partial class EnumMapConverter<T0>
    {
        /// <summary>
        /// Takes the value-to-wire map; a wire string outside it, or a token that is not a string,
        /// reads as <paramref name="unknown"/>.
        /// </summary>
        public EnumMapConverter(IReadOnlyDictionary<T0, string> map, T0 unknown)
        {
            toWire = map.ToDictionary(p => p.Key, p => p.Value);
            byWire = map.ToDictionary(p => p.Value, p => p.Key, StringComparer.Ordinal);
            unknownValue = unknown;
        }

        public override T0 Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String)
            {
                reader.Skip();
                return unknownValue;
            }
            return byWire.TryGetValue(reader.GetString()!, out var value) ? value : unknownValue;
        }
    }
}
