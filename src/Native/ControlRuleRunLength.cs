/*
 * One rule's run-length setting: the rule number, K, a Min–Max range and a label.
 */
namespace StratumWin.Native
{
    public sealed class ControlRuleRunLength
    {
        public int Rule { get; set; }
        public int K { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public string Label { get; set; } = "";
    }
}
