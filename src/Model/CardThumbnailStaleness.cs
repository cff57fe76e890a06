namespace StratumWin.Model;

/// <summary>Which analysis cards still owe their thumbnail. Pure set membership over the
/// LAZY-FORM invariant — a summary is rebuilt only by a press, so a card's thumbnail can
/// trail only a change a press would have carried: the SELECTION MOVED (the detail that
/// opens is the press's own body, reread at summary value at press time — the scope line
/// says "most recently changed by" because the rows behind a save grew past the ones
/// behind this thumbnail) or a FRESH REFRESH LANDED OTHER CARDS (one fresh `all` normalizes
/// the whole list at once; a card bearing no new press keeps the thumbnail it already has —
/// the viewer shows EXACTLY that summary, so an immediate re-render would only replay the
/// same creation transition for the same answer, and the carrying card animates on its own
/// partial edits and selection). A card's own press clears its mark with the rest.</summary>
public sealed class CardThumbnailStaleness<TCard> where TCard : class
{
    /// <summary>
    /// Membership is by reference, not by the card's Equals, so two equal-valued cards are tracked
    /// separately and a rebuilt card object never inherits an old mark.
    /// </summary>
    private readonly HashSet<TCard> _cards = new(ReferenceEqualityComparer.Instance);

    public bool IsEmpty => _cards.Count == 0;

    /// <summary>A fresh list (prepend / normalize / diagnostics on): the selected card keeps
    /// its own through EXPLANATION mode — the viewer leads with the written threat before a
    /// draw — the others owe theirs.</summary>
    public void AllChanged(IEnumerable<TCard> cards, TCard? selected)
    {
        // The selected card is skipped, so it keeps its thumbnail. Passing a null selection marks
        // every card.
        foreach (var card in cards)
            if (!ReferenceEquals(card, selected)) _cards.Add(card);
    }

    /// <summary>The selection moved (a card was chosen, an edit cleared it, a new report
    /// replaced the list): every card whose drawing carried the retired selection owes a
    /// re-render — including cards a STALE fetch built while it was selected (this runs at
    /// error time too; the mark waits out the refetch's two requests).</summary>
    public void SelectionChanged(IEnumerable<TCard> cards, Func<TCard, bool> drawsSelection)
    {
        foreach (var card in cards)
            if (drawsSelection(card)) _cards.Add(card);
    }

    /// <summary>The cards still owing a thumbnail, in the given order — taken once the
    /// request that excused them has answered.</summary>
    public List<TCard> TakeOwed(IReadOnlyList<TCard> cards)
    {
        // Keeps the caller's order and drops marks for cards no longer in the list; the set is
        // cleared even for those, so marks never outlive one take.
        var owed = cards.Where(_cards.Contains).ToList();
        _cards.Clear();
        return owed;
    }
}
