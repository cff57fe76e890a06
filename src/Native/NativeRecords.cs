using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native
{
    /// <summary>
    /// The tabs open on the document and which one the screen is on.
    /// The strip shows only when more than one tab is open.
    /// </summary>
    public sealed record DocumentTabs(string Current, IReadOnlyList<DocumentTab> Tables)
    {
        /// <summary>
        /// Current is empty and there are no tabs, so ShowsStrip is false and StripDescriptor gives
        /// "strip: hidden".
        /// </summary>
        public static readonly DocumentTabs Empty = new("", Array.Empty<DocumentTab>());

        /// <summary>
        /// Reads <c>{current, tables: [{key, name, hasRecipe, rebuildRefusal}]}</c>; an empty or
        /// unreadable reply is <see cref="Empty"/>.
        /// </summary>
        public static DocumentTabs Parse(string? json) =>
            NativeRecordJson.Read<DocumentTabs>(json) is { } tabs
                ? new(tabs.Current ?? "", tabs.Tables ?? Array.Empty<DocumentTab>())
                : Empty;

        public bool ShowsStrip => Tables.Count > 1;

        /// <summary>
        /// Describes the strip as text: hidden, or shown with one line per
        /// tab, marking the current one and those made from another.
        /// </summary>
        public string StripDescriptor()
        {
            // With one tab or none, the strip stays hidden, so a single tab is never listed.
            if (!ShowsStrip)
            {
                return "strip: hidden";
            }
            var lines = new List<string> { "strip: shown" };
            foreach (var tab in Tables)
            {
                lines.Add(
                    $"tab: {tab.Name}" +
                    (tab.Key == Current ? " [current]" : "") +
                    (tab.HasRecipe ? " [made from another]" : ""));
            }
            // Lines are joined with "\n" and there is no trailing newline. For two tabs the result
            // has three lines.
            return string.Join("\n", lines);
        }
    }

    /// <summary>
    /// One alias as the sidebar shows it: its id, its mode, and the title
    /// that spells out what the name stands for.
    /// </summary>
    public sealed record AliasCard(string Id, string Mode, string Title);

    /// <summary>
    /// The aliases a table gives names to, shown together in the sidebar.
    /// </summary>
    public sealed record AliasGroup(string Key, string Name, IReadOnlyList<AliasCard> Cards)
    {
        /// <summary>
        /// Reads <c>[{key, name, cards: [{id, mode, title}]}]</c>; an empty or unreadable reply is
        /// no groups.
        /// </summary>
        public static IReadOnlyList<AliasGroup> ParseList(string? json) =>
            NativeRecordJson.Read<List<AliasGroup>>(json)?.ConvertAll(g => g with { Cards = g.Cards ?? Array.Empty<AliasCard>() })
            ?? new List<AliasGroup>();
    }

    /// <summary>
    /// What the window should ask before a recipe is rebuilt from another,
    /// and which files the rebuild writes.
    /// </summary>
    public sealed record RebuildQuestion(
        RebuildQuestion.Kinds Kind,
        string Name,
        string Message,
        IReadOnlyList<string> Writes,
        RebuildWorkflowGates Workflow = default
    )
    {
        /// <summary>
        /// Reads <c>{kind, name, message, writes, workflow}</c>, the kind in snake_case
        /// (<c>filter_changed</c>); an empty or unreadable reply asks nothing (<see cref="Kinds.None"/>).
        /// </summary>
        public static RebuildQuestion Parse(string? json) =>
            NativeRecordJson.Read<RebuildQuestion>(json) is { } q
                ? q with { Name = q.Name ?? "", Message = q.Message ?? "", Writes = q.Writes ?? Array.Empty<string>() }
                : new(Kinds.None, "", "", Array.Empty<string>());

        public enum Kinds
        {
            None,
            Refused,
            FilterChanged,
            EditsReplaced,
        }
    }

    /// <summary>
    /// Which gates surround the step a rebuild is about.
    /// </summary>
    public sealed record RebuildWorkflowGates(
        bool ReadsFromDisk,
        bool CallsCode,
        string File,
        string Id
    );

    /// <summary>
    /// What the window shows, and asks when it asks, over the rows about
    /// to go. Title says what is about to happen; Lines holds the rows'
    /// labels. Asks is whether there are any lines to ask about.
    /// </summary>
    public sealed record DeleteQuestion(string Title, IReadOnlyList<string> Lines)
    {
        /// <summary>
        /// An empty Lines means nothing is asked, even when Title is set.
        /// </summary>
        public bool Asks => Lines.Count > 0;

        /// <summary>
        /// Reads <c>{title, lines}</c>; an empty or unreadable reply asks nothing.
        /// </summary>
        public static DeleteQuestion Parse(string? json) =>
            NativeRecordJson.Read<DeleteQuestion>(json) is { } q
                ? new(q.Title ?? "", q.Lines ?? Array.Empty<string>())
                : new("", Array.Empty<string>());
    }

    /// <summary>The JSON reading shared by the document records.</summary>
    internal static class NativeRecordJson
    {
        /// <summary>
        /// The bridge's camelCase names, read without regard to case (as Dataset.JsonOpts reads
        /// them), and enums as snake_case words.
        /// </summary>
        static readonly JsonSerializerOptions Options = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
        };

        /// <summary>The value in <paramref name="json"/>; null when it is empty, JSON null or unreadable.</summary>
        public static T? Read<T>(string? json) where T : class
        {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonSerializer.Deserialize<T>(json, Options); }
            catch (JsonException) { return null; }
        }
    }
}
