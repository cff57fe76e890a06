/*
 * Holds the outcome of a code-signature check as one of three kinds plus a reason; the private
 * constructor means instances come only from the three factory methods.
 */
namespace StratumWin.Licensing;

public sealed class CodeSignatureResult
{
    public enum ResultKind { Skipped, Valid, Tampered }

    public ResultKind Kind { get; }
    public string Reason { get; }

    private CodeSignatureResult(ResultKind kind, string reason)
    {
        Kind = kind;
        Reason = reason;
    }

    public static CodeSignatureResult Skipped(string reason)
        => new(ResultKind.Skipped, reason);

    /// <summary>
    /// A valid result carries an empty reason rather than null.
    /// </summary>
    public static CodeSignatureResult Valid()
        => new(ResultKind.Valid, string.Empty);

    public static CodeSignatureResult Tampered(string reason)
        => new(ResultKind.Tampered, reason);
}
