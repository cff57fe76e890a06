namespace StratumWin.Native;

/// <summary>Maps a dataset row to its row in the grid's display order.</summary>
public interface IDisplayRowSource
{
    /// <summary>
    /// Gets an absolute dataset row and returns where the grid shows it.
    /// </summary>
    long GridDisplayRow(long absoluteRow);
}
