namespace StratumWin.Native;

/// <summary>Sort order of a frequency table.</summary>
public enum FrequencyOrder
{
    /// <summary>
    /// Explicit values so the ints match across the native boundary.
    /// </summary>
    ValueAscending = 0,
    ValueDescending = 1,
    CountAscending = 2,
    CountDescending = 3,
    ValueAsc = ValueAscending, ValueDesc = ValueDescending, CountAsc = CountAscending, CountDesc = CountDescending,
}
