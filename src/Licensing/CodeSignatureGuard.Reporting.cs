using System;
using System.Collections.Generic;
using Stratum.Diagnostics;

namespace StratumWin.Licensing;

// The per-image verdict with its observation, and the observe mode's reading of the primary image.
public static partial class CodeSignatureGuard
{
    /// <summary>
    /// One image's verdict: a bad digest is Tampered; no trusted signature is Skipped (an unsigned
    /// development build); a valid signature is Valid when the signer matches the pinned publisher,
    /// and otherwise Tampered under <paramref name="strictCertificate"/>, Skipped without it. A probe
    /// or certificate read that throws is Skipped: it proves nothing either way.
    /// </summary>
    internal static ImageVerification ApplyStrategyReporting(
        string? publisher,
        string path,
        AuthenticodeStatePresenceProbe probe,
        SigningCertificateExtractor extractor,
        bool strictCertificate = false)
    {
        var name = FileName(path);
        int status;
        try { status = probe(path); }
        catch (Exception error)
        {
            return new(CodeSignatureResult.Skipped(name + ": " + error.Message),
                new CodeSignatureImageObservation(name, "unreadable", null, null, null, null, null, error.Message));
        }
        switch (ClassifyTrustStatus(status))
        {
            case SigningCertificateVerdict.Tampered:
                return new(CodeSignatureResult.Tampered(name + " does not match its signature"),
                    new CodeSignatureImageObservation(name, "tampered", status, null, null, null, null, "bad digest"));
            case SigningCertificateVerdict.NoSignature:
                return new(CodeSignatureResult.Skipped(name + " carries no trusted signature"),
                    new CodeSignatureImageObservation(name, "unsigned", status, null, null, null, null, "no trusted signature"));
        }
        SigningCertificateIdentity identity;
        try { identity = extractor(path); }
        catch (Exception error)
        {
            return new(CodeSignatureResult.Skipped(name + ": " + error.Message),
                new CodeSignatureImageObservation(name, "signed", status, null, null, null, null, error.Message));
        }
        bool matches = IdentifierMatches(publisher, identity.CommonName, identity.Organization);
        var observation = new CodeSignatureImageObservation(name, "signed", status, identity.Subject,
            identity.CommonName, identity.Organization, matches, matches ? "publisher matches" : "other publisher");
        if (matches) return new(CodeSignatureResult.Valid(), observation);
        return new(strictCertificate
            ? CodeSignatureResult.Tampered(name + " is signed by another publisher")
            : CodeSignatureResult.Skipped(name + " is signed by another publisher"), observation);
    }

    /// <summary>The observe mode's reading: the primary image only (none when there is none).</summary>
    internal static CodeSignatureObservation ObservePrimaryImage(
        string? publisher, IReadOnlyList<string> imagePaths, Func<string, ImageVerification> verifyImage) =>
        new(DateTimeOffset.UtcNow, publisher,
            imagePaths.Count == 0 ? [] : [verifyImage(imagePaths[0]).Observation]);
}
