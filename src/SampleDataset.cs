using System.IO;
using StratumWin.Native;

namespace StratumWin;

/// <summary>
/// The sample documents installed beside the program in its Samples folder: the "Housing Market"
/// table the Explore edition and the tour start from, and the housing dashboards of the Help menu.
/// </summary>
internal static class SampleDataset
{
    public const string HousingMarket = "Housing Market";
    public const string HousingDashboards = "Housing Satisfaction Dashboards";

    /// <summary>Where the sample documents are installed.</summary>
    public static string Folder => Path.Combine(AppContext.BaseDirectory, "Samples");

    /// <summary>The installed document of the sample <paramref name="name"/>.</summary>
    public static string PathOf(string name) => Path.Combine(Folder, name + ".stratum");

    /// <summary>The sample <paramref name="name"/>, read from its document and marked as the
    /// sample. Throws when this installation does not carry it.</summary>
    public static Dataset Load(string name = HousingMarket)
    {
        var path = PathOf(name);
        if (!File.Exists(path))
            throw new FileNotFoundException(
                Loc.Fill("The sample “%@” is not installed (it belongs at %@).", name, path), path);
        var ds = StratumFile.Load(path);
        ds.IsSample = true;
        return ds;
    }
}
