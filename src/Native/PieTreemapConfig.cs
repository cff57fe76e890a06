/*
 * Pie and treemap options. Both share category and measure slots starting at -1, an OtherPct of 5,
 * a gallery string and legend detail. The pie adds sort, direction, angle and hole settings, and
 * the treemap adds levels.
 */
namespace StratumWin.Native
{
    public sealed class PieConfig
    {
        public int CategoryCol { get; set; } = -1;
        public int MeasureCol { get; set; } = -1;
        public int Sort { get; set; } = 0;
        public double OtherPct { get; set; } = 5;
        public string GalleryCsv { get; set; } = "";
        public int SliceLabels { get; set; } = 1;
        public int LegendDetail { get; set; } = 0;
        public int Flags { get; set; }
        public bool Clockwise { get; set; } = true;
        public double StartAngle { get; set; } = 0;
        /// <summary>
        /// HoleSize starts at 0.55 and StartAngle at 0, and neither setter limits its range.
        /// </summary>
        public double HoleSize { get; set; } = 0.55;
    }

    public sealed class TreemapConfig
    {
        public int CategoryCol { get; set; } = -1;
        public int MeasureCol { get; set; } = -1;
        public double OtherPct { get; set; } = 5;
        public string GalleryCsv { get; set; } = "";
        public string LevelsCsv { get; set; } = "";
        public int TileLabels { get; set; } = 2;
        public int LegendDetail { get; set; } = 0;
        public int Flags { get; set; }
    }
}
