using System.Collections.Generic;
using System.Linq;

namespace StratumWin.Model;

/// <summary>What an open card owes when one Settings field moves: which
/// kind of card a changed field can reach, not what number the card
/// derives.</summary>
public static class PreferenceRefresh
{
    /// <summary>The visible content of one kind of card.</summary>
    public static CardContent ContentOf(AnalysisKind kind) => kind switch
    {
        AnalysisKind.Charts => CardContent.Graphics,
        AnalysisKind.Report => CardContent.Numbers,
        AnalysisKind.Datasheet => CardContent.Typography,
        _ => CardContent.None,
    };

    /// <summary>True when a field in <paramref name="scope"/> changing can
    /// put content into a card with <paramref name="content"/>
    /// still on screen. <see cref="PreferenceScope.Appearance"/> answers
    /// "yes" for every content, since it is about every control at once.</summary>
    public static bool Affects(PreferenceScope scope, CardContent content)
    {
        // Appearance is checked first and wins for any content, including CardContent.None.
        if ((scope & PreferenceScope.Appearance) != 0)
        {
            return true;
        }
        // Each branch needs both the card's content bit and the matching scope bit set.
        if ((content & CardContent.Numbers) != 0
            && (scope & PreferenceScope.Numbers) != 0)
        {
            return true;
        }
        if ((content & CardContent.Graphics) != 0
            && (scope & PreferenceScope.Graphics) != 0)
        {
            return true;
        }
        if ((content & CardContent.Typography) != 0
            && (scope & PreferenceScope.Typography) != 0)
        {
            return true;
        }
        // A scope of General only reaches a card through the Appearance check, so on its own it
        // never marks a card stale.
        return false;
    }

    /// <summary>Convenience for the recompute trigger call site: true when
    /// changing the field in <paramref name="scope"/> can reach a card of
    /// <paramref name="kind"/>.</summary>
    public static bool Affects(PreferenceScope scope, AnalysisKind kind)
        => Affects(scope, ContentOf(kind));

    /// <summary>How many of the given cards a change of preferences in
    /// <paramref name="scope"/> would put stale.</summary>
    public static int CountAffected(PreferenceScope scope, IEnumerable<AnalysisKind> cards)
        => cards.Count(k => Affects(scope, k));
}
