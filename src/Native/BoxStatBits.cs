/*
 * Bits choosing which summary statistics a box plot reports, plus a table pairing each bit with
 * its display name.
 */
using System;

namespace StratumWin.Native;

public static class BoxStatBits
{
    public const int Mean = 1 << 0;
    public const int StdDev = 1 << 1;
    public const int Count = 1 << 2;
    public const int Min = 1 << 3;
    public const int Max = 1 << 4;
    public const int Q1 = 1 << 5;
    public const int Median = 1 << 6;
    public const int Q3 = 1 << 7;
    public const int Iqr = 1 << 8;
    public const int Range = 1 << 9;
    public const int Skewness = 1 << 10;
    public const int Kurtosis = 1 << 11;
    /// <summary>
    /// Default sets bits 0, 1, 2 and 9: 1 + 2 + 4 + 512 = 519.
    /// </summary>
    public const int Default = Mean | StdDev | Count | Range;

    /// <summary>
    /// Pairs display names with bits in listing order; Count is shown as "N".
    /// </summary>
    public static readonly (string Name, int Bit)[] All =
    [
        ("Mean", Mean), ("StdDev", StdDev), ("N", Count), ("Min", Min),
        ("Max", Max), ("Q1", Q1), ("Median", Median), ("Q3", Q3),
        ("IQR", Iqr), ("Range", Range), ("Skewness", Skewness),
        ("Kurtosis", Kurtosis),
    ];
}
