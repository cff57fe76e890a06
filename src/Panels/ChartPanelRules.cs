using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Panels;

/// <summary>
/// The rules under the distribution and scatter panels' pickers and galleries, apart from the
/// panels so they run without a window or the engine.
/// </summary>
internal static class ChartPanelRules
{
    /// <summary>The gallery picker's selection: the gallery columns, plus
    /// <paramref name="token"/> while parameters are offered and the parameter gallery is on.</summary>
    internal static HashSet<string> GalleryProxy(IEnumerable<string> gallery, string token, bool offersParameters,
        bool paramGallery)
    {
        var proxy = new HashSet<string>(gallery);
        if (offersParameters && paramGallery) proxy.Add(token);
        return proxy;
    }

    /// <summary>What a committed gallery picker selection means: its columns, and the parameter
    /// gallery flag, null (kept as it was) while parameters are not offered.</summary>
    internal static (List<string> Columns, bool? ParamGallery) CommitGalleryProxy(IEnumerable<string> proxy,
        string token, bool offersParameters)
    {
        var columns = proxy.Where(n => n != token).ToList();
        return (columns, offersParameters ? proxy.Contains(token) : null);
    }

    /// <summary>Each section's first cell: the sections' counts summed in order.</summary>
    internal static List<(string Request, int Start)> SectionStarts(IEnumerable<(string Label, int Count)> sections)
    {
        var starts = new List<(string Request, int Start)>();
        int start = 0;
        foreach (var (label, count) in sections)
        {
            starts.Add((label, start));
            start += count;
        }
        return starts;
    }
}
