using System;
using System.Globalization;

/// <summary>
/// Contract for the launch screen's print-size boxes: what they display, and when a typed value is
/// acted on. The binding is <c>UpdateSourceTrigger=Explicit</c> reading the text property, and the
/// live source re-reads and rewrites it when the enclosing tree changes — so a commit on every
/// keystroke rewrote a field mid-edit with the model's nearest representable figure. Commit
/// therefore happens at Enter, at committing Tab, and at focus loss.
///
/// Engine-free so the contract cannot drift from the binding, and so the retype tests run without
/// the native bridge.
/// </summary>
namespace StratumWin.Model
{
    public sealed partial class MeasurementFieldEdit
    {
        /// <summary>
        /// True only while Restate is writing, so a commit fired by that programmatic write is
        /// ignored rather than echoed back to the model.
        /// </summary>
        private bool _restating;
        private readonly int _fractionDigits;

        public MeasurementFieldEdit(int fractionDigits)
        {
            _fractionDigits = fractionDigits;
        }

        /// <summary>
        /// What the two box layers print. Their figures come out of engine arithmetic that
        /// dither (0.1 displays as 0.1000000000000002), and both round here rather than leaking
        /// the bit pattern.
        /// </summary>
        public static int WidthFieldDigits =>
            StratumWin.Native.EngineConstants.PrintFigure.WidthFieldFractionDigits;

        public static int ResolutionFieldDigits =>
            StratumWin.Native.EngineConstants.PrintFigure.ResolutionFieldFractionDigits;

        /// <summary>Rounds to the box's precision first, since the box is where the engine's
        /// figure is first displayed.</summary>
        public static string FieldText(double value, int fractionDigits)
        {
            // '#' digits drop trailing zeros: with 2 digits, 0.1000000000000002 prints as "0.1"
            // and 3.0 prints as "3".
            string format = fractionDigits > 0
                ? "0." + new string('#', fractionDigits)
                : "0";
            // Formatting uses the current culture, so the decimal separator follows the user's
            // locale.
            return value.ToString(format, CultureInfo.CurrentCulture);
        }

        public static string Text(double value)
        {
            // Fixed to at most two fraction digits, independent of the box's configured precision.
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }

        public void Restate(Action<string> write, double value)
        {
            _restating = true;
            // The flag is reset in finally so a throwing writer cannot leave every later commit
            // ignored.
            try { write(FieldText(value, _fractionDigits)); }
            finally { _restating = false; }
        }

        public bool Commit(string? text, Action<double> onChange)
        {
            // An unparseable text commits nothing and returns false, leaving the model value
            // unchanged.
            if (!_restating && Read(text) is double value)
            {
                onChange(value);
                return true;
            }
            return false;
        }
    }
}
