/*
 * Immutable value holding canvas and content rectangles, a design size and a scale.
 */
namespace StratumWin.Native;

using System.Windows;

public readonly record struct ChartScreenFit(
    Rect Canvas,
    Rect Content,
    Size Design,
    double Scale)
{
}
