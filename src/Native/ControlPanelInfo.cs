/*
 * Panel title, y-axis label and a HasSecondary flag.
 */
namespace StratumWin.Native
{
    public sealed class ControlPanelInfo
    {
        public string Title { get; set; } = "";
        public bool HasSecondary { get; set; }
        public string YLabel { get; set; } = "";
    }
}
