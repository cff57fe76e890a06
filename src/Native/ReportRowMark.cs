using System;

namespace StratumWin.Native;

/// <summary>
/// The shared mark every writer draws for marked rows.
/// </summary>
public static class ReportRowMark
{
    /// <summary>The mark preceding a marked row's label.</summary>
    public const string Glyph = "✓";

    /// <summary>Color every writer renders <see cref="Glyph"/> in.</summary>
    public static readonly (byte r, byte g, byte b) Color = (0x21, 0x9E, 0x4F);

    /// <summary>
    /// Splits a label into its mark and the label underneath. An unmarked row keeps its label
    /// unchanged.
    /// </summary>
    public static (string? Mark, string Label) Split(string? label, bool marked)
    {
        label ??= "";
        // The glyph is stripped only when the row is marked, so an unmarked label that starts with
        // the glyph keeps it as text.
        if (!marked || !label.StartsWith(Glyph, StringComparison.Ordinal))
            return (null, label);
        string rest = label[Glyph.Length..];
        // Only one separating space is dropped; any further leading spaces stay in the label.
        if (rest.StartsWith(" ", StringComparison.Ordinal)) rest = rest[1..];
        return (Glyph, rest);
    }
}
