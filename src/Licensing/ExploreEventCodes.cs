/*
 * Maps each ExploreEvent to a string code by using the enum's integer value as an index into a
 * fixed table. Values outside the table get one fallback code. Events are marked as tracked by
 * their integer value, and the codes of those events are gathered into a set, so a code string can
 * be checked without knowing which event it came from.
 */
namespace StratumWin.Licensing;

/// <summary>Maps explore events to their wire codes.</summary>
internal static class ExploreEventCodes
{
    // Indexed by the event's value; anything outside the table maps to the fallback code.
    private static readonly string[] Codes =
    {
        ie.bmd.br(), ie.bmd.bS(), ie.bmd.bs(), ie.bmd.bT(), ie.bmd.bt(), ie.bmd.bU(), ie.bmd.bu(), ie.bmd.bV(), ie.bmd.bv(), ie.bmd.bW(),
        ie.bmd.bw(), ie.bmd.bX(), ie.bmd.bx(), ie.bmd.bY(), ie.bmd.by(), ie.bmd.bZ(), ie.bmd.bz(), ie.bmd.CA(), ie.bmd.Ca(), ie.bmd.CB(),
        ie.bmd.Cb(), ie.bmd.CC(), ie.bmd.Cc(), ie.bmd.CD(), ie.bmd.Cd(), ie.bmd.CE(), ie.bmd.Ce(), ie.bmd.CF(), ie.bmd.Cf(), ie.bmd.CG(),
        ie.bmd.Cg(), ie.bmd.CH(), ie.bmd.Ch(), ie.bmd.CI(), ie.bmd.Ci(), ie.bmd.CJ(), ie.bmd.Cj(), ie.bmd.CK(), ie.bmd.Ck(), ie.bmd.CL(),
        ie.bmd.Cl(), ie.bmd.CM(), ie.bmd.Cm(), ie.bmd.CN(), ie.bmd.Cn(), ie.bmd.CO(), ie.bmd.Co(), ie.bmd.CP(), ie.bmd.Cp(), ie.bmd.CQ(),
        ie.bmd.Cq(), ie.bmd.CR(), ie.bmd.Cr(), ie.bmd.CS(), ie.bmd.Cs(), ie.bmd.CT(), ie.bmd.Ct(), ie.bmd.CU(), ie.bmd.Cu(), ie.bmd.CV(),
    };

    /// <summary>
    /// Built once, from every defined enum value. It relies on Codes being declared above it,
    /// because static field initializers run in textual order.
    /// </summary>
    private static readonly HashSet<string> TrackedCodes =
        new(Enum.GetValues<ExploreEvent>().Where(IsTracked).Select(EventCode));

    public static string EventCode(ExploreEvent e)
    {
        int i = (int)e;
        // The table holds 60 entries, so -1 or 60 both return the fallback code.
        return i >= 0 && i < Codes.Length ? Codes[i] : ie.bmd.Cv();
    }

    /// <summary>
    /// The tracked events are those whose values are 6, 17, 28 and 33 through 36, seven values in
    /// all. Renumbering the enum changes this set.
    /// </summary>
    public static bool IsTracked(ExploreEvent e) => (int)e is 6 or 17 or 28 or (>= 33 and <= 36);

    public static bool IsTrackedCode(string code) => TrackedCodes.Contains(code);
}
