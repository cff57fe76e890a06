
/*
 * Five cluster-analysis option bits, bits 0 to 4, OR-ed together into a single int argument.
 */
namespace StratumWin.Native;

/// <summary>Cluster-analysis option bits.</summary>
public static class ClusterFlags
{
    public const int Standardize = 1 << 0;
    public const int ShowCentroids = 1 << 1;
    public const int ShowDiagnostics = 1 << 2;
    public const int DendroColorCut = 1 << 3;
    public const int ElbowSilhouette = 1 << 4;
}
