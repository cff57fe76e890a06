/*
 * Per-kind annotation defaults, each keyed by a Kind string: colour channels R, G and B with A
 * starting at 1, a dash style starting at "solid", and a width starting at 0.
 */
using System.Windows;

namespace StratumWin.Native
{
    public sealed class AnnotationDefault
    {
        public string Kind { get; set; } = "";
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
        public double A { get; set; } = 1;
    }

    public sealed class AnnotationDashDefault
    {
        public string Kind { get; set; } = "";
        public string Dash { get; set; } = "solid";
    }

    public sealed class AnnotationWidthDefault
    {
        public string Kind { get; set; } = "";
        public double Width { get; set; }
    }
}
