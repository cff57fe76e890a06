using System.Collections.Generic;

namespace StratumWin.Model;

// The column order when the sheet is frozen: identifier columns first, then the rest, each keeping their
// order; the frozen count is the number of identifier columns.
public static class DatasheetFreezeRules
{
    public readonly struct Plan
    {
        public Plan(IReadOnlyList<int> order, int frozenCount)
        {
            Order = order;
            FrozenCount = frozenCount;
        }

        public IReadOnlyList<int> Order { get; }
        public int FrozenCount { get; }
    }

    public static Plan Compute(bool frozen, IReadOnlyList<bool>? isIdentifier)
    {
        // A null list is treated as no columns, giving an empty order.
        int n = isIdentifier != null ? isIdentifier.Count : 0;
        var order = new int[n];
        if (!frozen)
        {
            for (int i = 0; i < n; i++) order[i] = i;
            return new Plan(order, 0);
        }
        int frozenCount = 0;
        // Identifiers first in their own order; for flags [F,T,F,T] the order becomes 1,3,0,2 and
        // the frozen count is 2.
        for (int i = 0; i < n; i++) if (isIdentifier![i]) order[frozenCount++] = i;
        // The count is saved here because frozenCount keeps growing in the next loop.
        int frozen_ = frozenCount;
        for (int i = 0; i < n; i++) if (!isIdentifier![i]) order[frozenCount++] = i;
        return new Plan(order, frozen_);
    }
}
