using System.Globalization;

namespace StratumWin.Model
{
    public sealed partial class MeasurementFieldEdit
    {
        /// <summary>The typed figure in the user's culture, as <see cref="FieldText"/> prints it;
        /// null for empty, non-numeric or non-finite text.</summary>
        public static double? Read(string? text) =>
            double.TryParse(text?.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out var value)
                && double.IsFinite(value)
                ? value
                : null;
    }
}
