namespace StratumWin.Native
{
    /// <summary>
    /// What the chart does with a left button going down on a panel.
    ///
    /// The rule lives in native code.
    /// </summary>
    public static class ChartPressRoute
    {
        public const int None          = 0;
        public const int DragLabel     = 1;
        public const int Select        = 2;
        public const int SelectOrZoom  = 3;
        public const int Zoom          = 4;
        public const int ResetZoom     = 5;

        /// <summary>
        /// Every route decision is made natively, so changing these constants must keep them
        /// matching the native side.
        /// </summary>
        public static int For(bool onLabel, bool selects, bool zooms, bool shift, bool ctrl,
                              int clickCount)
        {
            // Flags cross to native code as 0 or 1; the returned value is expected to be one of
            // the route constants above, with clickCount passed through unchanged.
            return RowMarkingNative.PressRoute(onLabel ? 1 : 0, selects ? 1 : 0, zooms ? 1 : 0,
                                               shift ? 1 : 0, ctrl ? 1 : 0, clickCount);
        }

        /// <summary>Only the select route draws a selection rectangle.</summary>
        public static bool DrawsSelectionRectangle(int route) => route == Select;
    }
}
