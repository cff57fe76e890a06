/*
 * Clustering options as one settable object: method, distance and linkage codes, K, Restarts and
 * Seed, view and axis choices, and elbow limits. No setter checks ranges or relations between
 * fields.
 */
namespace StratumWin.Native
{
    public sealed class ClusteringConfig
    {
        public int Method { get; set; }
        public int Distance { get; set; }
        public int Linkage { get; set; } = 3;
        public int K { get; set; } = 3;
        public int Restarts { get; set; } = 10;
        public int Seed { get; set; } = 1;
        public int View { get; set; }
        public int AxisMode { get; set; }
        public int AxisXIdx { get; set; } = -1;
        public int AxisYIdx { get; set; } = -1;
        public int Flags { get; set; }
        public int DendroLeaves { get; set; } = 48;
        /// <summary>
        /// ElbowKMax and ElbowKMaxShown both start at 10 and ElbowKMaxCeiling at 50. Nothing here
        /// keeps the first two at or under the ceiling.
        /// </summary>
        public int ElbowKMax { get; set; } = 10;
        public int Algorithm { get; set; }
        public double Tolerance { get; set; }
        public string VariablesCsv { get; set; } = "";
        public int ElbowKMaxShown { get; set; } = 10;
        public int ElbowKMaxCeiling { get; set; } = 50;
    }
}
