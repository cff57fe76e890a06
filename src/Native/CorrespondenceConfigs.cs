/*
 * Correspondence option shapes: stored defaults, map settings with two dimension indices and
 * ellipses, and a dimension-count result.
 */
namespace StratumWin.Native
{
    public sealed class CorrespondenceDefaults
    {
        public int RowVar { get; set; } = -1;
        public int ColVar { get; set; } = -1;
        public bool InclMissing { get; set; }
        public int Dims { get; set; }
        public int Frequency { get; set; } = -1;
    }

    public sealed class CorrespondenceMapConfig
    {
        public int RowVar { get; set; } = -1;
        public int ColVar { get; set; } = -1;
        public int Dim1 { get; set; }
        /// <summary>
        /// Dim1 starts at 0 and Dim2 at 1, giving two different dimensions by default.
        /// </summary>
        public int Dim2 { get; set; } = 1;
        /// <summary>
        /// InclMissing is an int here but a bool in CorrespondenceDefaults, so copying a value
        /// between the two needs a conversion.
        /// </summary>
        public int InclMissing { get; set; }
        public int Frequency { get; set; } = -1;

        public int Ellipses { get; set; }
        public double EllipsePercent { get; set; } = 95;
    }

    public sealed class CorrespondenceMapDimensions
    {
        public int Dimensions { get; set; }
        public bool OneDimensional { get; set; }
    }
}
