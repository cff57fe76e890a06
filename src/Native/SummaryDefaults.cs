/*
 * Summary-table defaults: three formatting flags on, a weight name, parameter and subgroup names,
 * picked statistics and the offered catalogue. Each list is created new for every instance.
 */
using System.Collections.Generic;

namespace StratumWin.Native
{
    public sealed class SummaryDefaults
    {
        public bool FormatParamRow { get; set; } = true;
        public bool FormatSubgroupRow { get; set; } = true;
        public bool FormatStatCol { get; set; } = true;
        public string Weight { get; set; } = "";
        public List<string> Params { get; set; } = new();
        public List<string> Subgroups { get; set; } = new();
        public List<SummaryPick> Picks { get; set; } = new();
        public List<SummaryStatGroupDto> Catalog { get; set; } = new();
    }
}
