namespace StratumWin.Model;

/// <summary>
/// Holds the last-bound column-set hash key so a rebind of the *same* column identities is a no-op
/// while a genuinely different one advances it.
/// </summary>
public sealed class ColumnIdentityWatch
{
    private long _last;

    public void Reset(long columnsHashKey) => this._last = columnsHashKey;
    /// <summary>
    /// Reports whether the key differs from the last one and stores it either way, so two calls
    /// with a new key return true then false.
    /// </summary>
    public bool Advance(long columnsHashKey) { bool b = columnsHashKey != this._last; this._last = columnsHashKey; return b; }
}
