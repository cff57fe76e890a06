/*
 * Bubble chart options: x, y and size column slots starting at -1, fit and smoothing settings, and
 * a diameter range.
 */
namespace StratumWin.Native
{
    public sealed class BubbleConfig
    {
        public int XCol { get; set; } = -1;
        public int YCol { get; set; } = -1;
        public int SizeCol { get; set; } = -1;
        public string GroupsCsv { get; set; } = "";
        public string GalleryCsv { get; set; } = "";
        public int FitCode { get; set; }
        public double Smooth { get; set; } = 0.5;
        /// <summary>
        /// 30.0 / 5.0 evaluates to 6 and 220.0 / 5.0 to 44, so a new config has a diameter range of
        /// 6 to 44.
        /// </summary>
        public double MinDiameter { get; set; } = 30.0 / 5.0;
        public double MaxDiameter { get; set; } = 220.0 / 5.0;
        public int SizeModeCode { get; set; }
        public int Flags { get; set; }
        public string RefLines { get; set; } = "";
    }
}
