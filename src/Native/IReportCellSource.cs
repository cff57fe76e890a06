using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>Supplies a block of report cells for the given rows and columns.</summary>
public interface IReportCellSource
{
    /// <summary>
    /// rows and cols are index lists; one call fetches the whole block.
    /// </summary>
    ReportCellBlock Fetch(IReadOnlyList<int> rows, IReadOnlyList<int> cols);
}
