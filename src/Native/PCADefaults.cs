/*
 * PCA defaults: parameter names, Standardise and HighlightLoadings on, LoadingScale set to
 * "eigenvectors", and Retain at 0.
 */
using System.Collections.Generic;

namespace StratumWin.Native
{
    public sealed class PCADefaults
    {
        public List<string> Params { get; set; } = new();
        public bool Standardise { get; set; } = true;
        public bool HighlightLoadings { get; set; } = true;
        public string LoadingScale { get; set; } = "eigenvectors";
        public int Retain { get; set; }
    }
}
