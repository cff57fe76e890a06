using System.Text;
using System.Text.Json;
using StratumWin.Native;

namespace StratumWin.Licensing;

/// <summary>What the reading providers ask of the local model server.</summary>
public static class CloudExchangeRequest
{
    /// <summary>Where the local model server lists its model tags: the engine's address.</summary>
    public static string LocalModelTagsUrl => CloudReadingNative.Default.OllamaTagsUrl;

    /// <summary>The listing's text when the body is one (an object with a "models" list); null for
    /// anything else.</summary>
    public static string? ListedTagsText(byte[] body)
    {
        try
        {
            var text = Encoding.UTF8.GetString(body);
            using var doc = JsonDocument.Parse(text);
            return doc.RootElement.ValueKind == JsonValueKind.Object
                   && doc.RootElement.TryGetProperty("models", out var models)
                   && models.ValueKind == JsonValueKind.Array
                ? text
                : null;
        }
        catch (JsonException) { return null; }
    }
}
