/*
 * Exposes a read-only set of hidden column names and an ordered list of column names.
 */
using System.Collections.Generic;
namespace StratumWin.Controls;
public interface IReportPresentationSource
{
    IReadOnlySet<string> LiveHiddenColumns { get; }
    IReadOnlyList<string> LiveColumnOrder { get; }
}
