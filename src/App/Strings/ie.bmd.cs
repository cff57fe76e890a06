/*
 * Every public accessor passes its own name, via nameof, to the one private helper, which builds
 * the message and throws, so no accessor ever returns. The class holds no state: the calls are
 * independent, may come in any order, and each one throws afresh.
 */
using App.Strings;

namespace ie;

/// <summary>
/// Accessors of the licensing layer's hidden strings. Their data is not in this repository, so each
/// accessor fails with <see cref="HiddenStringUnavailableException"/> naming itself; nothing here
/// decodes or stands in for a string.
/// </summary>
internal static class bmd
{
    /// <summary>The read of an accessor's entry: the hidden data is absent, so it always fails.</summary>
    private static string Entry(string accessor) =>
        throw new HiddenStringUnavailableException("ie.bmd." + accessor + "()");

    /// <summary>
    /// nameof(CA) yields "CA", so this call throws with the text "ie.bmd.CA()". Because the text
    /// comes from nameof, renaming a method changes its message with it.
    /// </summary>
    public static string CA() => Entry(nameof(CA));
    public static string CB() => Entry(nameof(CB));
    public static string CC() => Entry(nameof(CC));
    public static string CD() => Entry(nameof(CD));
    public static string CE() => Entry(nameof(CE));
    public static string CF() => Entry(nameof(CF));
    public static string CG() => Entry(nameof(CG));
    public static string CH() => Entry(nameof(CH));
    public static string CI() => Entry(nameof(CI));
    public static string CJ() => Entry(nameof(CJ));
    public static string CK() => Entry(nameof(CK));
    public static string CL() => Entry(nameof(CL));
    public static string CM() => Entry(nameof(CM));
    public static string CN() => Entry(nameof(CN));
    public static string CO() => Entry(nameof(CO));
    public static string CP() => Entry(nameof(CP));
    public static string CQ() => Entry(nameof(CQ));
    public static string CR() => Entry(nameof(CR));
    public static string CS() => Entry(nameof(CS));
    public static string CT() => Entry(nameof(CT));
    public static string CU() => Entry(nameof(CU));
    public static string CV() => Entry(nameof(CV));
    public static string CW() => Entry(nameof(CW));
    /// <summary>
    /// C# names are case-sensitive, so Ca is a separate member from CA above. The two messages
    /// differ only in case: "ie.bmd.Ca()" against "ie.bmd.CA()".
    /// </summary>
    public static string Ca() => Entry(nameof(Ca));
    public static string Cb() => Entry(nameof(Cb));
    public static string Cc() => Entry(nameof(Cc));
    public static string Cd() => Entry(nameof(Cd));
    public static string Ce() => Entry(nameof(Ce));
    public static string Cf() => Entry(nameof(Cf));
    public static string Cg() => Entry(nameof(Cg));
    public static string Ch() => Entry(nameof(Ch));
    public static string Ci() => Entry(nameof(Ci));
    public static string Cj() => Entry(nameof(Cj));
    public static string Ck() => Entry(nameof(Ck));
    public static string Cl() => Entry(nameof(Cl));
    public static string Cm() => Entry(nameof(Cm));
    public static string Cn() => Entry(nameof(Cn));
    public static string Co() => Entry(nameof(Co));
    public static string Cp() => Entry(nameof(Cp));
    public static string Cq() => Entry(nameof(Cq));
    public static string Cr() => Entry(nameof(Cr));
    public static string Cs() => Entry(nameof(Cs));
    public static string Ct() => Entry(nameof(Ct));
    public static string Cu() => Entry(nameof(Cu));
    public static string Cv() => Entry(nameof(Cv));
    /// <summary>
    /// The E group follows the same pattern. Nothing fails on a first call and then gets cached, so
    /// a caller that catches the exception and retries gets the same exception again.
    /// </summary>
    public static string EA() => Entry(nameof(EA));
    public static string EC() => Entry(nameof(EC));
    public static string ED() => Entry(nameof(ED));
    public static string EE() => Entry(nameof(EE));
    public static string EH() => Entry(nameof(EH));
    public static string EI() => Entry(nameof(EI));
    public static string EJ() => Entry(nameof(EJ));
    public static string EK() => Entry(nameof(EK));
    public static string EN() => Entry(nameof(EN));
    public static string EO() => Entry(nameof(EO));
    public static string EQ() => Entry(nameof(EQ));
    public static string ER() => Entry(nameof(ER));
    public static string Ec() => Entry(nameof(Ec));
    public static string Ed() => Entry(nameof(Ed));
    public static string Eg() => Entry(nameof(Eg));
    public static string Eh() => Entry(nameof(Eh));
    public static string Ei() => Entry(nameof(Ei));
    public static string Ej() => Entry(nameof(Ej));
    public static string Ek() => Entry(nameof(Ek));
    public static string En() => Entry(nameof(En));
    public static string Eq() => Entry(nameof(Eq));
    /// <summary>
    /// A caller that catches HiddenStringUnavailableException can tell from the message alone which
    /// accessor failed, since every message carries the qualified accessor name.
    /// </summary>
    public static string av() => Entry(nameof(av));
    public static string bS() => Entry(nameof(bS));
    public static string bT() => Entry(nameof(bT));
    public static string bU() => Entry(nameof(bU));
    public static string bV() => Entry(nameof(bV));
    public static string bW() => Entry(nameof(bW));
    public static string bX() => Entry(nameof(bX));
    public static string bY() => Entry(nameof(bY));
    public static string bZ() => Entry(nameof(bZ));
    public static string bp() => Entry(nameof(bp));
    public static string br() => Entry(nameof(br));
    public static string bs() => Entry(nameof(bs));
    public static string bt() => Entry(nameof(bt));
    public static string bu() => Entry(nameof(bu));
    public static string bv() => Entry(nameof(bv));
    public static string bw() => Entry(nameof(bw));
    public static string bx() => Entry(nameof(bx));
    public static string by() => Entry(nameof(by));
    public static string bz() => Entry(nameof(bz));
    /// <summary>
    /// Three-letter names follow the same pattern. Here nameof gives "cna", so the message is
    /// "ie.bmd.cna()".
    /// </summary>
    public static string cna() => Entry(nameof(cna));
    public static string cnb() => Entry(nameof(cnb));
    public static string dP() => Entry(nameof(dP));
    public static string dZ() => Entry(nameof(dZ));
    public static string dw() => Entry(nameof(dw));
    /// <summary>
    /// This is the last accessor. Adding one means copying this line and matching the nameof
    /// argument to the new method's name, so its message names the right accessor.
    /// </summary>
    public static string dz() => Entry(nameof(dz));
}
