namespace StratumWin.Native
{
    /// <summary>
    /// What a row click means, as the grid decides it.
    /// </summary>
    public static class RowClick
    {
        public const int Select = 0;
        public const int Extend = 1;
        public const int Toggle = 2;

        /// <summary>
        /// Shift wins over Ctrl, so a press with both held extends rather than toggles; with
        /// neither held the click selects.
        /// </summary>
        public static int For(bool shift, bool ctrl)
        {
            if (shift) return Extend;
            if (ctrl)  return Toggle;
            return Select;
        }
    }
}
