/*
 * Holds control chart settings and a lookup for per-bar summary text. ControlBarSummaries wraps a
 * string map and answers any missing key with an empty string. ControlChartConfig is a property
 * bag whose only computed default is RulesMask.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace StratumWin.Native
{
    public sealed class ControlBarSummaries
    {
        private readonly Dictionary<string, string> _map;

        /// <summary>
        /// [Optional] lets C# callers write new ControlBarSummaries(), which passes null and gets a
        /// new empty map. A non-null map is stored by reference, so later changes to it show
        /// through Get.
        /// </summary>
        public ControlBarSummaries([Optional] Dictionary<string, string>? map) =>
            _map = map ?? new Dictionary<string, string>();

        /// <summary>
        /// Returns "" for an absent key instead of throwing. A null key still makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        public string Get(string key) => _map.TryGetValue(key, out var value) ? value : "";
    }

    public sealed class ControlChartConfig
    {
        public int ValueCol { get; set; } = -1;
        public int SubgroupCol { get; set; } = -1;
        public int SampleSizeCol { get; set; } = -1;
        public int OrderCol { get; set; } = -1;
        public int SubgroupSize { get; set; } = 5;
        public int DispersionMode { get; set; }
        public int LimitsSource { get; set; }
        /// <summary>
        /// The default comes from StratumNative.ControlChartDefaultRulesMask, which is called once
        /// for each new instance rather than cached here.
        /// </summary>
        public int RulesMask { get; set; } = StratumNative.ControlChartDefaultRulesMask();
        public int Flags { get; set; }
        public double CustomCenter { get; set; }
        public double CustomSigma { get; set; } = 1;
        public double CusumK { get; set; } = 0.5;
        public double CusumH { get; set; } = 5;
        public double EwmaLambda { get; set; } = 0.2;
        public double EwmaL { get; set; } = 3;
        public string GalleryCsv { get; set; } = "";
        public int PhaseCol { get; set; } = -1;
        public int PhaseMode { get; set; }
        public string BaselinePhase { get; set; } = "";
        public double KSigma { get; set; } = 3;
        public int MrSpan { get; set; } = 2;
        public int MrMethod { get; set; }
        public string RuleRunLengths { get; set; } = "";
    }
}
