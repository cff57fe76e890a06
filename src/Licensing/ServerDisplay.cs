/*
 * Holds content from the server, made of an id, a title, a body and action buttons, that is shown
 * in place of a local error. Of gets that content back from a LicensingException. SitePage checks
 * a path the server gave and adds a string-table prefix to it. Each ServerDisplayAction finds its
 * Kind by looking up its id in the shared Kinds table.
 */
using System;
using System.Collections.Generic;
using App.Strings;

namespace StratumWin.Licensing;

/// <summary>Content the activation server wants shown instead of a local error.</summary>
public sealed class ServerDisplay
{
    readonly IReadOnlyList<ServerDisplayAction> displayActions;

    public string Id { get; }
    public string Title { get; }
    public string Body { get; }
    public IReadOnlyList<ServerDisplayAction> Actions => displayActions;

    public ServerDisplay(
        string id,
        string title,
        string body,
        IReadOnlyList<ServerDisplayAction>? actions = null)
    {
        Id = id;
        Title = title;
        Body = body;

        // A null actions argument becomes an empty list, so Actions is never null.
        displayActions = actions ?? [];
    }

    public const int TitleLimit = 120, BodyLimit = 600, LabelLimit = 40, ActionLimit = 4;

    public static readonly IReadOnlyList<(string Id, ServerDisplayKind Kind)> Kinds;

    public const int PathLimit = 200;

    public static string? SitePage(string? path)
    {
        // The path must start with '/' and be at most 200 characters long. For example, a
        // 201-character path returns null, and so does "help" without a leading slash.
        if (string.IsNullOrEmpty(path) || path[0] != '/' || path.Length > PathLimit) return null;
        // Either of two string-table substrings, matched ordinally, rejects the path.
        if (path.Contains(StringTable.GetString645(), StringComparison.Ordinal) || path.Contains(StringTable.GetString646(), StringComparison.Ordinal)) return null;
        // Every character must be an ASCII letter or digit, '/', '-', '_' or '.'. A space or '?'
        // anywhere makes the result null.
        foreach (char character in path)
            if (!char.IsAsciiLetterOrDigit(character) && character != '/' && character != '-' && character != '_' && character != '.') return null;
        return StringTable.GetString647() + path;
    }

    static string Truncate(string text, int limit) => text.Length > limit ? text[..limit] : text;

    /// <summary>
    /// Gives null for any exception that is not a LicensingException, and also when its Display is
    /// null.
    /// </summary>
    public static ServerDisplay? Of(Exception error) => (error as LicensingException)?.Display;
}

public sealed record ServerDisplayAction(string Id, string Label, string? Path = null)
{
    public ServerDisplayKind? Kind => KindOf(Id);

    /// <summary>
    /// Searches by exact, case-sensitive id and returns the first match. An unknown id, or a Kinds
    /// table that is still null, gives null.
    /// </summary>
    static ServerDisplayKind? KindOf(string id)
    {
        if (ServerDisplay.Kinds is null) return null;
        foreach (var (kindId, kind) in ServerDisplay.Kinds)
            if (kindId == id) return kind;
        return null;
    }
}
