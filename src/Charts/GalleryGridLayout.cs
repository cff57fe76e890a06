namespace StratumWin.Charts;

/// <summary>The gallery's packing — one rule for every panel, chart and
/// report. The only input is the viewport: an equal-cell grid with a fixed
/// gap, drawn left-to-right, top-to-bottom, row by row.</summary>
public static class GalleryGridLayout
{
    /// <summary>The smallest panel, in DIPs, that still counts as fitting
    /// inside one picture.</summary>
    public const double MinimumPanelHeight = 112;
    public const double MinimumPanelWidth = 96;
    public const double DensityCheckSpacing = 12;

    /// <summary>The screen cell floor for a chart panel.</summary>
    public const double CellMinScreenHeight = 320;

    /// <summary>The screen cell floor for a controls row and for a
    /// capability cell.</summary>
    public const double ControlCellMinScreenHeight = 300;

    /// <summary>The screen cell floor for a table.</summary>
    public const double TightCellMinScreenHeight = 280;

    public const double SingleArtifactInset = 24;

    // The column counts the grid may use.
    public const int MinColumns = 1;
    public const int MaxColumns = 10;

    /// <summary>The number of rows <paramref name="panels"/> occupies at
    /// <paramref name="columns"/> per row.</summary>
    public static int Rows(int panels, int columns)
    {
        // Column counts below one are treated as one, which keeps the division defined.
        int columns2 = Math.Max(1, columns);
        int total = Math.Max(0, panels);
        // A panel count of zero or less still yields one row, so callers never divide by zero
        // rows. For example, 7 panels at 3 columns give (7 + 2) / 3 = 3 rows.
        return Math.Max(1, (total + columns2 - 1) / columns2);
    }

    /// <summary>The height in DIPS of ONE panel when
    /// <paramref name="rows"/> rows share
    /// <paramref name="canvasHeight"/> DIPS with
    /// <paramref name="spacing"/> around and between them.</summary>
    public static double PanelHeight(double canvasHeight, int rows,
        double spacing)
    {
        int rows2 = Math.Max(1, rows);
        double inner = canvasHeight - 2 * spacing;
        // The canvas keeps a gap on both outer edges plus one gap between each pair of rows. For
        // example, 600 DIPs, 3 rows and a gap of 12 give (576 - 24) / 3 = 184. A negative result
        // clamps to 0, so a cramped canvas fails the fit test instead of producing negative sizes.
        return Math.Max(0, (inner - (rows2 - 1) * spacing) / rows2);
    }

    /// <summary>The width in DIPS of ONE panel when
    /// <paramref name="columns"/> columns share
    /// <paramref name="canvasWidth"/> DIPS, the same arithmetic as
    /// <see cref="PanelHeight"/>.</summary>
    public static double PanelWidth(double canvasWidth, int columns,
        double spacing)
    {
        int columns2 = Math.Max(1, columns);
        double inner = canvasWidth - 2 * spacing;
        return Math.Max(0, (inner - (columns2 - 1) * spacing) / columns2);
    }

    /// <summary>True when <paramref name="panels"/> cells at
    /// <paramref name="columns"/> per row fit inside the canvas with every
    /// panel at least <see cref="MinimumPanelHeight"/> tall and
    /// <see cref="MinimumPanelWidth"/> wide.</summary>
    public static bool FitsInOnePicture(int panels, int columns,
        double canvasWidth, double canvasHeight, double spacing)
    {
        int rows = Rows(panels, columns);
        // Both axes must pass. A tall, narrow window with many columns fails on width even when
        // the rows fit.
        return PanelHeight(canvasHeight, rows, spacing) >= MinimumPanelHeight
            && PanelWidth(canvasWidth, columns, spacing)
                >= MinimumPanelWidth;
    }

    /// <summary>Convenience for the live viewport: 48 DIPs are taken off each
    /// axis and cells are spaced by <see cref="DensityCheckSpacing"/>.</summary>
    public static bool FitsInOnePicture(int panels, int columns,
        double canvasWidth, double canvasHeight)
        => FitsInOnePicture(panels, columns, canvasWidth - 48,
            canvasHeight - 48, DensityCheckSpacing);

    /// <summary>The height in DIPS of ONE screen row given
    /// <paramref name="rows"/> rows and the insets around them, never below
    /// <paramref name="floor"/>. An infinite or undefined height resolves to
    /// the floor.</summary>
    public static double ScreenRowHeight(double viewportHeight, int rows,
        double spacing, double topInset, double bottomInset, double floor)
    {
        int rows2 = Math.Max(1, rows);
        double natural = (viewportHeight - topInset - bottomInset
            - (rows2 - 1) * spacing) / rows2;
        // An infinite viewport height, as under an unconstrained measure, or a NaN height makes
        // the natural height non-finite. Math.Max would pass NaN through, so the floor is returned
        // explicitly.
        if (!double.IsFinite(natural))
        {
            return floor;
        }
        return Math.Max(floor, natural);
    }

    /// <summary>The column count for <paramref name="panels"/> cells laid
    /// out without a saved choice: the smallest square grid that holds them,
    /// within <see cref="MinColumns"/>..<see cref="MaxColumns"/>.</summary>
    public static int SquareColumns(int panels)
        => Math.Clamp((int)Math.Ceiling(Math.Sqrt(Math.Max(1, panels))), MinColumns, MaxColumns);

    /// <summary>Cell <paramref name="index"/>'s rectangle (x, y, w, h) in a
    /// grid of <paramref name="columns"/> per row drawn from
    /// (<paramref name="x"/>, <paramref name="y"/>) across
    /// <paramref name="width"/>, rows <paramref name="rowHeight"/> tall, with
    /// <paramref name="spacing"/> around and between the cells.</summary>
    public static (double X, double Y, double W, double H) CellRect(int index, int columns,
        double rowHeight, double x, double y, double width, double spacing)
    {
        int columns2 = Math.Max(1, columns);
        double cellW = PanelWidth(width, columns2, spacing);
        int row = index / columns2, col = index % columns2;
        return (x + spacing + col * (cellW + spacing), y + spacing + row * (rowHeight + spacing),
            cellW, Math.Max(0, rowHeight));
    }
}
