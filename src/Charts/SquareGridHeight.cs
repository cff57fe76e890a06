using System.Globalization;
using System.Windows.Data;

namespace StratumWin.Charts;

/// <summary>Turns an available height into a cell height: the height less
/// the stack inset, times the factor given as parameter (1 when none), never
/// below 1. An unknown or too small height gives NaN.</summary>
internal sealed class SquareGridHeight : IValueConverter
{
    private const double StackInset = 8;

    public object Convert(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        // Only a boxed double counts as the factor. A string parameter from XAML silently falls
        // back to 1.
        double factor = parameter is double p ? p : 1;
        if (value is double height && height > StackInset)
        {
            // The height must exceed the inset, or the result is NaN, which WPF treats as
            // automatic height. For example, a height of 408 with a factor of 0.5 gives 200.
            return Math.Max(1, (height - StackInset) * factor);
        }
        return double.NaN;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
        => throw new NotSupportedException();
}
