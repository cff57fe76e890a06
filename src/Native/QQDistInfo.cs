/*
 * Pairs a distribution code with its label.
 */
namespace StratumWin.Native
{
    public sealed class QQDistInfo
    {
        public int Code { get; set; }
        public string Label { get; set; } = "";
    }
}
