/*
 * Writes a parsed JSON value in one fixed text form so a signature check sees the same bytes for
 * equal content. It recurses through objects and arrays, sorts object members by ordinal name, and
 * joins entries with bare commas. All key and string text goes through the string overload.
 * Scalars are written as literals or their raw text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace StratumWin.Licensing
{
    public static partial class LicensingJson
    {
        /// <summary>
        /// The canonical form the signature covers: no whitespace, object members sorted by ordinal
        /// key, array order kept, numbers as they were written, strings escaped as
        /// <see cref="WriteCanonical(System.Text.StringBuilder, string)"/> does.
        /// </summary>
        private static void WriteCanonical(System.Text.StringBuilder sb, JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    sb.Append('{');
                    bool first = true;
                    // The ordinal sort keeps the order independent of culture. OrderBy is stable,
                    // so repeated property names stay in their source order.
                    foreach (var member in element.EnumerateObject().OrderBy(m => m.Name, StringComparer.Ordinal))
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteCanonical(sb, member.Name);
                        sb.Append(':');
                        WriteCanonical(sb, member.Value);
                    }
                    sb.Append('}');
                    break;
                case JsonValueKind.Array:
                    sb.Append('[');
                    int i = 0;
                    foreach (var item in element.EnumerateArray())
                    {
                        if (i++ > 0) sb.Append(',');
                        WriteCanonical(sb, item);
                    }
                    sb.Append(']');
                    break;
                case JsonValueKind.String:
                    // GetString gives the unescaped text, so two differently escaped spellings of
                    // the same string reach the string writer alike.
                    WriteCanonical(sb, element.GetString()!);
                    break;
                case JsonValueKind.Number:
                    // Raw text keeps the number exactly as written, so 1, 1.0 and 1e0 stay
                    // distinct.
                    sb.Append(element.GetRawText());
                    break;
                case JsonValueKind.True:
                    sb.Append("true");
                    break;
                case JsonValueKind.False:
                    sb.Append("false");
                    break;
                case JsonValueKind.Null:
                    sb.Append("null");
                    break;
                default:
                    // This is reached only by an Undefined element, such as a default JsonElement.
                    throw new JsonException("not a JSON value");
            }
        }
    }
}
