using System.Text.Json;

namespace StratumWin.Native;

/// <summary>Reading the bridge's structured words: the error envelope
/// <c>{kind, message, text}</c>, a message <c>{key, args}</c> whose arguments are
/// <c>{int}</c>, <c>{text}</c> or a nested <c>{message}</c>, and an op reply that carries its
/// message beside <c>ok</c>/<c>error</c> and its notes as a list of messages.</summary>
public static partial class BridgeError
{
    /// <summary>The envelope in the bridge's last-error JSON, or null when there is none or it
    /// does not parse.</summary>
    public static Envelope? Parse(string? json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            return new Envelope
            {
                Kind = Str(root, "kind")?.ToLowerInvariant() switch
                {
                    "localized" => Kind.Localized,
                    "diagnostic" => Kind.Diagnostic,
                    _ => Kind.None,
                },
                Message = root.TryGetProperty("message", out var m) ? ReadMessage(m) : null,
                Text = Str(root, "text"),
            };
        }
        catch (JsonException) { return null; }
    }

    /// <summary>The words an op reply, an envelope or a bare message carries, rendered; null when
    /// the text holds none, so the caller falls back to its English.</summary>
    public static string? RenderOpMessage(string? json, Func<string, string>? translate)
    {
        if (string.IsNullOrEmpty(json)) return null;
        translate ??= s => s;
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.ValueKind != JsonValueKind.Object) return null;
            if (root.TryGetProperty("kind", out _)) return Render(Parse(json), translate);
            var message = ReadMessage(root.TryGetProperty("message", out var m) ? m : root);
            return message == null ? null : Render(message, translate);
        }
        catch (JsonException) { return null; }
    }

    /// <summary>The op reply's notes, each rendered; empty when it has none.</summary>
    public static List<string> RenderNotes(string? json, Func<string, string> translate)
    {
        var notes = new List<string>();
        if (string.IsNullOrEmpty(json)) return notes;
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind != JsonValueKind.Object
                || !doc.RootElement.TryGetProperty("notes", out var list)
                || list.ValueKind != JsonValueKind.Array) return notes;
            foreach (var note in list.EnumerateArray())
            {
                if (note.ValueKind == JsonValueKind.String) notes.Add(translate(note.GetString() ?? ""));
                else if (ReadMessage(note) is { } message) notes.Add(Render(message, translate));
            }
        }
        catch (JsonException) { }
        return notes;
    }

    internal static Message? ReadMessage(JsonElement e)
    {
        if (e.ValueKind != JsonValueKind.Object || Str(e, "key") is not { } key) return null;
        var message = new Message { Key = key };
        if (e.TryGetProperty("args", out var args) && args.ValueKind == JsonValueKind.Array)
            foreach (var a in args.EnumerateArray())
                message.Args.Add(ReadArgument(a));
        return message;
    }

    private static Argument ReadArgument(JsonElement a) => a.ValueKind switch
    {
        JsonValueKind.Number => new Argument { Int = a.TryGetInt64(out var n) ? n : (long)a.GetDouble() },
        JsonValueKind.String => new Argument { Text = a.GetString() },
        JsonValueKind.Object when a.TryGetProperty("int", out var i) && i.TryGetInt64(out var n) => new Argument { Int = n },
        JsonValueKind.Object when a.TryGetProperty("message", out var m) => new Argument { Message = ReadMessage(m) },
        JsonValueKind.Object => new Argument { Text = Str(a, "text") },
        _ => new Argument(),
    };

    private static string? Str(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
}
