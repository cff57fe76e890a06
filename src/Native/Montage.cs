using System;
using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>A card referenced by id and title.</summary>
public sealed record MontageRef(string Id, string Title);

/// <summary>A card row for the template picker.</summary>
public sealed record MontageCardRow(
    string Id,
    string Mode,
    string Title,
    string ParentID);

/// <summary>A configured tab page.</summary>
public sealed record MontageTabInfo(
    string Id,
    string Title,
    string Name,
    IReadOnlyList<string> Cards);

/// <summary>The full tab model for the Montage workbench.</summary>
public sealed record MontageTabsInfo(
    bool Tabbed,
    int Selected,
    int PageCount,
    IReadOnlyList<MontageTabInfo> Tabs)
{
    /// <summary>The empty state with a single page and no tabs.</summary>
    public static readonly MontageTabsInfo Empty = new(
        false,
        0,
        1,
        Array.Empty<MontageTabInfo>());
}

/// <summary>A named target on one tab.</summary>
public sealed record MontageTabTarget(string Tab, string Name, bool Enabled);
