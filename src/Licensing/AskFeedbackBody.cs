using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Licensing;

/// <summary>The ask feedback request body, under its wire names.</summary>
public sealed record AskFeedbackBody(
    [property: JsonPropertyName("license_key")] string LicenseKey,
    [property: JsonPropertyName("machine_fingerprint")] string MachineFingerprint,
    [property: JsonPropertyName("app_version")] string AppVersion,
    [property: JsonPropertyName("payload")] JsonElement Payload);
