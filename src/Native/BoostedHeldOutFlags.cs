namespace StratumWin.Native;

/// <summary>Boosted-tree held-out validation option bits.</summary>
public static class BoostedHeldOutFlags
{
    /// <summary>
    /// Two independent bits; zero means stratified with early stopping.
    /// </summary>
    public const int Unstratified = 1 << 0;
    public const int NoEarlyStopping = 1 << 1;
}
