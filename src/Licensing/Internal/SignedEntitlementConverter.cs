using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Licensing.Internal
{
    /// <summary>
    /// Reads the signed envelope <c>{ entitlement, signature_b64, key_id }</c>. The signature covers the
    /// canonical form of the entitlement object (<see cref="LicensingJson.Canonicalize"/>), which is kept
    /// as the bytes to verify; the entitlement itself is parsed from those same bytes.
    /// </summary>
    internal sealed class SignedEntitlementConverter : JsonConverter<SignedEntitlement>
    {
        public override SignedEntitlement Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var doc = JsonDocument.ParseValue(ref reader);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("entitlement", out var body) || body.ValueKind != JsonValueKind.Object)
                throw new JsonException("signed entitlement without an entitlement object");
            var canonical = LicensingJson.Canonicalize(body)
                ?? throw new JsonException("entitlement not canonicalizable");
            var entitlement = JsonSerializer.Deserialize<Entitlement>(canonical, options)
                ?? throw new JsonException("empty entitlement");
            return new SignedEntitlement(entitlement, canonical, Text(root, "signature_b64"), Text(root, "key_id"));
        }

        /// <summary>Only read: the envelope is the server's, and the cache keeps its parts separately.</summary>
        public override void Write(Utf8JsonWriter writer, SignedEntitlement value, JsonSerializerOptions options) =>
            throw new NotSupportedException();

        private static string Text(JsonElement obj, string name) =>
            obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString()! : "";
    }
}
