namespace StratumWin.Licensing;

/// <summary>What the licence card does when its test comes back.
/// This decides only WHEN to test again and WHETHER the states show.</summary>
public enum CardLicenceStep
{
    /// <summary>Show the states as they stand.</summary>
    Show,
    /// <summary>The test disagreed with the one before: test again,
    /// quietly. No states shown.</summary>
    RetestQuiet,
    /// <summary>Show the states after the second test.</summary>
    ShowSecond,
}

public static class CardLicenceRefresh
{
    /// <summary>
    /// Agreement with the previous test shows at once. Going from unlocked to locked shows only
    /// after a second test. Going from locked to unlocked retests quietly without showing anything.
    /// </summary>
    public static CardLicenceStep For(bool lockedBefore, bool lockedNow)
    {
        if (lockedNow == lockedBefore)
            return CardLicenceStep.Show;
        return lockedNow
            ? CardLicenceStep.ShowSecond
            : CardLicenceStep.RetestQuiet;
    }
}
