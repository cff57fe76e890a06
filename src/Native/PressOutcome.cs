namespace StratumWin.Native
{
    /// <summary>
    /// A left press, interpreted.
    /// </summary>
    public readonly record struct PressOutcome(PressKind Kind, int Op, double X0, double Y0, double X1, double Y1)
    {
        /// <summary>
        /// All-zero outcome with kind Nothing, used when a press produces no action.
        /// </summary>
        public static readonly PressOutcome Nothing = new(PressKind.Nothing, 0, 0, 0, 0, 0);
    }
}
