using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StratumWin.Model
{
    /// <summary>
    /// Pure rules the inspector's two-way field bindings share. WPF focus behavior is not
    /// reproducible in the headless tests, so the decisions those bindings make live here where
    /// the tests can reach them.
    /// </summary>
    public static class InspectorEditRules
    {
        // The sentinel a restyle dialog's weight row opens on when the node carries neither a
        // weight nor bold. The panel's control opens on "" instead (its text box starts empty),
        // which caught "(inherit)" landing in the current node's JSON as an unknown raw token and
        // silently losing every bold write while the view still showed bold. PickWeight keeps
        // minting nothing from this string; it only means "no weight picked".
        public const string InheritWeight = "(inherit)";

        /// <summary>
        /// What a commit writes: a copy of the edited style without the empty objects the editor
        /// created and the loaded style did not have. The edited style keeps them, since its rows
        /// still write into them.
        /// </summary>
        public static JsonObject Outgoing(JsonObject edited, JsonObject? loaded)
        {
            var copy = (JsonObject)edited.DeepClone();
            StripPlaceholders(copy, loaded);
            return copy;
        }

        /// <summary>
        /// Removes every nested object that ends up empty and has no counterpart in the loaded
        /// JSON, recursing through the objects it keeps.
        /// </summary>
        private static void StripPlaceholders(JsonObject node, JsonObject? loaded)
        {
            // The keys are copied to a list first because removing from a JsonObject while
            // enumerating it would invalidate the enumeration.
            foreach (var key in node.Select(kv => kv.Key).ToList())
            {
                if (node[key] is JsonObject child)
                {
                    var loadedChild = loaded?[key] as JsonObject;
                    // Recursion runs before the emptiness check, so a child emptied only by its
                    // own stripped descendants is removed too.
                    StripPlaceholders(child, loadedChild);
                    // A child that is empty but exists in the loaded JSON is kept, so an object
                    // the file really had is never dropped.
                    if (child.Count == 0 && loadedChild == null)
                        node.Remove(key);
                }
            }
        }

        /// <summary>
        /// The text box commits its value on LostFocus and on Enter only. Gating the commit on a
        /// real change (not on reaching the page) keeps its shim from rewriting the JSON on a
        /// keystroke — and each such rewrite round-trips every value through the engine's number
        /// formatter, which is how a decimal string colours an engine float.
        /// </summary>
        public static bool IsTypedChange(string shownText, string text)
        {
            // Ordinal comparison, so whitespace or case differences still count as a change; an
            // unchanged commit writes nothing.
            return text != shownText;
        }

        /// <summary>
        /// What the picker shows for a node's current font. The producer's bold flag has exactly
        /// two of the JS shim's values — true, and false when the family has a real weight — so a
        /// token keeps it, true reads as bold, and false reads as the family's own weight, which
        /// has no token to name.
        /// </summary>
        public static string ShownWeight(JsonObject font)
        {
            // A non-empty weight token always wins over the bold flag; an empty string falls
            // through as if absent.
            if (font["weight"] is JsonValue v && v.TryGetValue<string>(out var w)
                && !string.IsNullOrEmpty(w))
                return w;
            // A missing bold, a non-boolean bold or false all read as the inherit sentinel.
            return font["bold"] is JsonValue b && b.TryGetValue<bool>(out var bold) && bold
                ? "bold" : InheritWeight;
        }

        /// <summary>
        /// What the picker commits: the stamp's shape with its weight replaced, not a new one.
        /// <c>bold</c> rides along because the engine consults it before the token — a node that
        /// owns a weight but still carries a stale <c>false</c> would name the family's own.
        /// </summary>
        public static void PickWeight(JsonObject font, string raw)
        {
            // The sentinel and null only clear the weight; bold is left as it was, so a node with
            // bold true still reads as bold.
            if (raw == null || raw == InheritWeight)
            {
                font.Remove("weight");
                return;
            }
            // Any other string is stored verbatim, including an empty one, which ShownWeight then
            // reads as no weight.
            font["weight"] = raw;
            // Bold is forced false beside every token so the engine, which reads bold first,
            // reaches the token.
            font["bold"] = false;
        }
    }
}
