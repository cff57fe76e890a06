using System;
using System.Collections.Generic;

namespace Stratum.Diagnostics
{
    /// <summary>What the self-check read of one image: its verdict word, trust status and signer.</summary>
    internal sealed record CodeSignatureImageObservation(
        string Image,
        string Verdict,
        int? Status,
        string? Subject,
        string? CommonName,
        string? Organization,
        bool? PinMatches,
        string Detail);

    /// <summary>One observe-mode sweep: when, the pinned publisher, and each image read.</summary>
    internal sealed record CodeSignatureObservation(
        DateTimeOffset At,
        string? Pin,
        IReadOnlyList<CodeSignatureImageObservation> Images);

    internal static class CodeSignatureDiagnostics
    {
        /// <summary>Writes an observe-mode sweep to the trace; it never changes a verdict.</summary>
        internal static void EmitOutcomeEvent(CodeSignatureObservation observation)
        {
            foreach (var image in observation.Images)
                System.Diagnostics.Trace.WriteLine(
                    $"code signature: {image.Image} {image.Verdict} (pin {observation.Pin}, {image.Detail})");
        }
    }
}

namespace Stratum.Security
{
    /// <summary>The publisher identity this build is signed under.</summary>
    internal sealed record StratumProductIdentity(string? TeamIdentifier)
    {
        internal static StratumProductIdentity Current { get; } =
            new(StratumWin.Licensing.LicensingConfig.TeamIdentifier);
    }
}
