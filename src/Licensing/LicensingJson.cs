/*
 * Provides the shared serializer settings for licensing payloads and a canonical byte form of JSON
 * values. Options use snake_case names, read names case-insensitively, omit nulls when writing,
 * and register converters for dates, enums and signed entitlements. Canonicalize renders a
 * JsonElement through WriteCanonical and encodes the text as UTF-8.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using StratumWin.Licensing.Internal;

namespace StratumWin.Licensing
{
    public static partial class LicensingJson
    {
        private static JsonSerializerOptions PlatformOptions()
        {
            var o = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
                PropertyNameCaseInsensitive = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            };
            o.Converters.Add(new FormatUtcDateConverter());
            // The second argument is passed as the converter's unknown value; for status that is
            // Expired rather than an Unknown member.
            o.Converters.Add(new EnumMapConverter<LicenseEdition>(LicensingEnumMaps.Edition, LicenseEdition.Unknown));
            o.Converters.Add(new EnumMapConverter<LicenseStatus>(LicensingEnumMaps.Status, LicenseStatus.Expired));
            o.Converters.Add(new EnumMapConverter<LicensingErrorCode>(LicensingEnumMaps.ErrorCode, LicensingErrorCode.None));
            o.Converters.Add(new SignedEntitlementConverter());
            return o;
        }

        /// <summary>
        /// Built once and shared; System.Text.Json locks options after first use, so converters
        /// cannot be added later.
        /// </summary>
        public static readonly JsonSerializerOptions Options = PlatformOptions();

        /// <summary>
        /// Any exception during writing or encoding yields null, so callers must check for it.
        /// </summary>
        public static byte[] Canonicalize(JsonElement obj)
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                WriteCanonical(sb, obj);
                return System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Quote, backslash and the common control characters get short escapes, and other
        /// characters below space get a numeric escape. Everything else, non-ASCII included, is
        /// copied as is.
        /// </summary>
        private static void WriteCanonical(System.Text.StringBuilder sb, string str)
        {
            sb.Append('"');
            foreach (var ch in str)
            {
                switch (ch)
                {
                    case '"': sb.Append(ie.bmd.Eg()); break;
                    case '\\': sb.Append(ie.bmd.EH()); break;
                    case '\b': sb.Append(ie.bmd.Eh()); break;
                    case '\t': sb.Append(ie.bmd.EI()); break;
                    case '\n': sb.Append(ie.bmd.Ei()); break;
                    case '\f': sb.Append(ie.bmd.EJ()); break;
                    case '\r': sb.Append(ie.bmd.Ej()); break;
                    default:
                        if (ch < ' ') sb.Append(ie.bmd.EK()).Append(((int)ch).ToString(ie.bmd.Ek(), CultureInfo.InvariantCulture));
                        else sb.Append(ch);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
