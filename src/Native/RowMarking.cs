namespace StratumWin.Native;


/// <summary>Bracket a worksheet export; disposing more than once ends it
/// only once.</summary>
public sealed class SingleExportScope : IDisposable
{
    /// <summary>
    /// Set on the first Dispose so a second call never sends an unmatched end to the bridge.
    /// </summary>
    bool _ended;
    public SingleExportScope() { RowMarkingNative.SingleExportBegin(); }
    public void Dispose()
    {
        if (_ended) return;
        _ended = true;
        RowMarkingNative.SingleExportEnd();
    }
}

/// <summary>Bracket an export whose tables take their title from the page.
/// Disposing more than once ends the scope only once.</summary>
public sealed class PageTitleScope : IDisposable
{
    bool _ended;
    public PageTitleScope() { RowMarkingNative.PageTitleBegin(); }
    public void Dispose()
    {
        if (_ended) return;
        _ended = true;
        RowMarkingNative.PageTitleEnd();
    }

    /// <summary>Close every open page-title scope for a nested export and
    /// reopen as many on disposal.</summary>
    public sealed class Suspended : IDisposable
    {
        int _taken;
        /// <summary>
        /// Counts how many scopes were open, so that Dispose reopens exactly that many and the
        /// nesting depth is restored.
        /// </summary>
        public Suspended()
        {
            // Loops until the bridge reports none active; with no open scope the loop never runs
            // and Dispose does nothing.
            while (RowMarkingNative.PageTitleActive() != 0)
            {
                RowMarkingNative.PageTitleEnd();
                _taken++;
            }
        }
        public void Dispose()
        {
            // Counts down so each begin matches one end taken above; a second Dispose finds zero
            // and does nothing.
            while (_taken > 0)
            {
                RowMarkingNative.PageTitleBegin();
                _taken--;
            }
        }
    }
}
