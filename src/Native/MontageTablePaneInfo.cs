/*
 * Immutable record holding a table pane's title, caption, choices, selection, measured size, row
 * count, overflow flag and spacing.
 */
using System.Collections.Generic;
using SkiaSharp;
using SkiaSharp.Views.WPF;

namespace StratumWin.Native;

/// <summary>
/// AlignX and AlignY default to 0 when omitted; Selected may be null.
/// </summary>
public sealed record MontageTablePaneInfo(
    string Title,
    string Caption,
    IReadOnlyList<MontageTableChoice> Choices,
    string? Selected,
    double Width,
    double Height,
    int RowCount,
    bool Overflows,
    double FontSize,
    double TitleFontSize,
    double Inset,
    double Spacing,
    double AlignX = 0,
    double AlignY = 0);
