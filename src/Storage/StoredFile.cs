namespace StratumWin.Storage;

/// <summary>
/// Absent and Unreadable are kept apart so a missing file is not treated like a damaged one.
/// </summary>
public enum StoredFileState
{
    /// <summary>Nothing on disk yet - first run, never saved.</summary>
    Absent,
    /// <summary>Read successfully.</summary>
    Loaded,
    /// <summary>Present but unreadable, or not the shape we expect.</summary>
    Unreadable,
}

/// <summary>
/// The outcome of reading one file: a value with a reason attached, because
/// "nothing there" and "there, but we couldn't make sense of it" are different
/// situations.
/// </summary>
public readonly record struct StoredFile<T> where T : class
{
    /// <summary>
    /// Holds the state, despite the name.
    /// </summary>
    public StratumWin.Storage.StoredFileState Value { get; }
    /// <summary>
    /// Null when nothing was read.
    /// </summary>
    public T? Body { get; }
    /// <summary>
    /// Optional text explaining the state.
    /// </summary>
    public string? Reason { get; }
    public bool Recovered { get; }

}
