/*
 * Turns engine JSON into a LabelEditPrompt, matching property names without regard to case.
 */
using System.Text.Json;

namespace StratumWin.Native {
    /// Decoding of the engine's label-edit prompt.
    public static class LabelEditPromptJson {
        private static readonly JsonSerializerOptions Opts =
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public static LabelEditPrompt? Parse(string? json) {
            if (string.IsNullOrEmpty(json)) return null;
            var prompt = JsonSerializer.Deserialize<LabelEditPrompt>(json, Opts);
            // JSON null, or a prompt with no rows, yields null; malformed JSON throws a
            // JsonException, since this method does not catch it.
            return prompt is { Rows: { Count: > 0 } } ? prompt : null;
        }
    }
}
