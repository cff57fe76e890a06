/*
 * Defines the data shapes used to carry gallery layouts, distribution cells, starter and scatter
 * column picks, a first-analysis decision, series tab rows and regression predictor choices.
 * Private DTO classes with settable properties and non-null string defaults sit beside public
 * records holding the same kind of data. FirstAnalysisDecision.Configure is the one piece of
 * behaviour: it turns column names into indices through the Dataset and writes a scatter,
 * box-whisker or histogram setup, carrying over every setting of the existing config that it does
 * not replace.
 */
namespace StratumWin.Native;
using System.Text.Json;
using System.Text.Json.Nodes;
using StratumWin.Model;

public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    public sealed partial record CurveGalleryLayout(bool Gallery,
                                                    List<int> Representative,
                                                    List<CurveGalleryCell> Cells);

    /// <summary>
    /// Strings start empty so readers never see null, but Params stays null when unset, so callers
    /// must check it.
    /// </summary>
    private sealed class CurveCellDto
    {
        public string Key { get; set; } = "";
        public string Display { get; set; } = "";
        public string Facet { get; set; } = "";
        public List<int>? @Params { get; set; }
    }

    private sealed class CurveLayoutDto
    {
        public bool Gallery { get; set; }
        public List<int>? Representative { get; set; }
        /// <summary>
        /// Representative and Cells are nullable lists, so an instance can exist without either
        /// list.
        /// </summary>
        public List<CurveCellDto>? Cells { get; set; }
    }

    public sealed record DistGalleryCell(string Key,
                                         string Display,
                                         int Param);

    private sealed class DistCellDto
    {
        public string Key { get; set; } = "";
        public string Display { get; set; } = "";
        /// <summary>
        /// Param starts at -1 rather than 0 when nothing sets it.
        /// </summary>
        public int Param { get; set; } = -1;
    }

    private sealed class StarterColumnsDto
    {
        public string Measure { get; set; } = "";
        public string Measure2 { get; set; } = "";
        public string Category { get; set; } = "";
    }

    private sealed class ScatterPairDto
    {
        public string X { get; set; } = "";
        public string Y { get; set; } = "";
    }

    public sealed record FirstAnalysisDecision(string ModeRawValue,
                                               AnalysisMode Mode,
                                               string X,
                                               string Y,
                                               string Measure,
                                               string Category,
                                               string ColorGroup,
                                               double Score,
                                               string Reason)
    {
        /// <summary>
        /// Dispatches on Mode.Key, and any key other than the three handled cases changes nothing.
        /// Each case reads the current config for id, or a fresh default when there is none, and
        /// passes its fields back unchanged except for the columns this decision supplies.
        /// </summary>
        public void Configure(Dataset ds, string id)
        {
            switch (Mode.Key)
            {
                case "scatter":
                {
                    int xi = ds.ColumnIndex(X), yi = ds.ColumnIndex(Y);
                    // Both axes are required; if either name does not resolve (ColumnIndex below
                    // zero) the method returns before touching the scatter config.
                    if (xi < 0 || yi < 0) return;
                    var c = ds.GetScatter(id) ?? new ScatterConfig();
                    // Column indices go in as strings, so X at index 2 and Y at index 5 are passed
                    // as "2" and "5".
                    ds.SetScatter(id, 3, c.Flags, c.Smooth, c.RefLines,
                                    xi.ToString(), yi.ToString(), c.GroupsCsv, c.GalleryCsv,
                                    c.OrderByCol, 1);
                    break;
                }
                case "boxWhisker":
                {
                    int mi = ds.ColumnIndex(Measure);
                    // Measure is required; without it, nothing is written.
                    if (mi < 0) return;
                    // Category and ColorGroup are optional: an unresolved name keeps the existing
                    // partitions or data groups instead of clearing them.
                    int ci = ds.ColumnIndex(Category), gi = ds.ColumnIndex(ColorGroup);
                    var cur = ds.GetBoxWhisker(id) ?? new BoxWhiskerConfig();
                    // The measure index is passed twice, once as an int and once as its string
                    // form.
                    ds.SetBoxWhisker(id, mi, cur.WhiskerType, cur.Flags, cur.TrendType,
                                     cur.StatsMask, cur.ParamGallery,
                                     ci >= 0 ? ci.ToString() : cur.PartitionsCsv,
                                     cur.GalleryCsv,
                                     mi.ToString(),
                                     gi >= 0 ? gi.ToString() : cur.DataGroupsCsv);
                    break;
                }
                case "histogram":
                {
                    int mi = ds.ColumnIndex(Measure);
                    if (mi < 0) return;
                    int ci = ds.ColumnIndex(Category);
                    var cur = ds.GetHistogram(id) ?? new HistogramConfig();
                    // ShowStats is stored as a number but passed as a bool, so any nonzero value
                    // means true.
                    ds.SetHistogram(id, mi, cur.Rule, cur.Bins, cur.BinWidth,
                                    cur.Flags, cur.StatsMask, cur.ShowStats != 0,
                                    cur.NormalityCode,
                                    ci >= 0 ? ci.ToString() : cur.PartitionsCsv,
                                    mi.ToString(),
                                    cur.GalleryCsv);
                    break;
                }
            }
        }
    }

    private sealed class FirstAnalysisDto
    {
        public string Mode { get; set; } = "";
        public string X { get; set; } = "";
        public string Y { get; set; } = "";
        public string Measure { get; set; } = "";
        public string Category { get; set; } = "";
        public string ColorGroup { get; set; } = "";
        public double Score { get; set; } = 0;
        public string Reason { get; set; } = "";
    }

    private sealed class SeriesTabRowDto
    {
        public string Key { get; set; } = "";
        public string Display { get; set; } = "";
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        /// <summary>
        /// Alpha defaults to 1 while R, G and B default to 0.
        /// </summary>
        public double A { get; set; } = 1;
        public JsonObject? DefaultStyle { get; set; }
        public int Fields { get; set; }
    }
    public sealed record RegressionPredictorOption(string Name,
                                                   List<string> Kinds,
                                                   string Kind);

    private sealed record PickedPredictorsDto(List<string> Numeric,
                                              List<string> Categorical);

    private sealed partial record RegressionResidualPredictorDto(string Name);
}
