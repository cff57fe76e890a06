namespace StratumWin.Storage;

/// <summary>
/// Absent and Failed are kept apart so a missing file is not treated like a damaged one.
/// </summary>
public enum StoredFileState
{
    /// <summary>Nothing on disk yet - first run, never saved.</summary>
    Absent,
    /// <summary>Read successfully.</summary>
    Present,
    /// <summary>Present but unreadable, or not the shape we expect.</summary>
    Failed,
}

/// <summary>
/// The outcome of reading one file: a value with a reason attached, because
/// "nothing there" and "there, but we couldn't make sense of it" are different
/// situations.
/// </summary>
public readonly record struct StoredFile<T> where T : class
{
    /// <summary>
    /// Absent, Present or Failed.
    /// </summary>
    public StratumWin.Storage.StoredFileState State { get; }
    /// <summary>
    /// Null when nothing was read.
    /// </summary>
    public T? Value { get; }
    /// <summary>
    /// Optional text explaining the state.
    /// </summary>
    public string? Reason { get; }
    /// <summary>
    /// True when the file could not be opened at all (a hold, a refused path), as opposed to
    /// opened and found damaged; the path is then marked unread for the session.
    /// </summary>
    public bool Unavailable { get; }

    public StoredFile(StoredFileState state, T? value, string? reason, bool unavailable)
        => (State, Value, Reason, Unavailable) = (state, value, reason, unavailable);
}
