using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace StratumWin.Model;

/// <summary>
/// Memoized text measurement for the vector figure path.
///
/// A figure can measure the same string several times in one render, and
/// FormattedText is a full shaping pipeline, so typefaces and measured
/// widths are cached per (family, bold) and (family, bold, text).
/// </summary>
public sealed partial class TextWidthCache
{
    private readonly double _dpi;
    private readonly double _size;
    private readonly Dictionary<(string Family, bool Bold), Typeface> _faces = new();
    private readonly Dictionary<(string Family, bool Bold, string Text), double> _widths = new();

    /// <summary>
    /// "Ag" spans an ascender and a descender, so the height covers a full line; ceiling gives
    /// whole device-independent units. Not cached, unlike widths.
    /// </summary>
    public double LineHeight(string family, bool bold)
        => Math.Ceiling(new FormattedText("Ag", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            Face(family, bold), _size, Brushes.Black, _dpi).Height);
}
