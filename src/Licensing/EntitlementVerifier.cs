using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace StratumWin.Licensing;

public static class EntitlementVerifier
{
    // KID -> 32-byte Ed25519 raw public key, parsed from the Base64 constants.
    // Empty dictionary if nothing/invalid.
    public static readonly IReadOnlyDictionary<string, Ed25519PublicKeyParameters> PublicKeys = LoadPublicKeys();

    /// <summary>
    /// Keys with a wrong length or bad Base64 are dropped one by one, so a single bad constant
    /// never blocks loading the others.
    /// </summary>
    private static Dictionary<string, Ed25519PublicKeyParameters> LoadPublicKeys()
    {
        var d = new Dictionary<string, Ed25519PublicKeyParameters>();
        foreach (var (kid, b64) in LicensingConfig.EntitlementPublicKeysB64)
        {
            try
            {
                var raw = Convert.FromBase64String(b64);
                // Ed25519 public keys are exactly 32 bytes; any other length is skipped rather
                // than thrown, leaving that KID absent.
                if (raw.Length == 32)
                    d[kid] = new Ed25519PublicKeyParameters(raw, 0);
            }
            catch { /* malformed key constant -> skipped */ }
        }
        return d;
    }

    /// <summary>Canonicalize delegates to the shared canonical JSON implementation.
    /// Takes the parsed object element.</summary>
    public static byte[] Canonicalize(JsonElement obj) => LicensingJson.Canonicalize(obj);

    /// <summary>Fail-closed entitlement gate for the legacy envelope: null unless the entitlement
    /// carries a license id, a machine fingerprint and a feature list without null entries.</summary>
    internal static StratumWin.Licensing.Entitlement? RequireCompleteLegacyEntitlement(StratumWin.Licensing.Entitlement? e)
    {
        // Each check returns null at the first gap, so a partly filled entitlement is treated like
        // no entitlement at all.
        if (e is null) return null;
        if (e.LicenseId == null || e.MachineFingerprint == null) return null;
        // A single null feature entry rejects the whole entitlement, not just that entry.
        if (e.Features == null || Array.Exists(e.Features, f => f == null)) return null;
        return e;
    }

    /// <summary>
    /// The entitlement, only when its signature verifies under the built-in key its key id names,
    /// it is complete, and it was issued to this machine's fingerprint; otherwise null.
    /// </summary>
    public static StratumWin.Licensing.Entitlement? Verify(SignedEntitlement? signed, string machineFingerprint) =>
        Verify(signed, machineFingerprint, PublicKeys);

    /// <summary>The check of <see cref="Verify(SignedEntitlement, string)"/> against a given key table.</summary>
    internal static StratumWin.Licensing.Entitlement? Verify(SignedEntitlement? signed, string machineFingerprint,
        IReadOnlyDictionary<string, Ed25519PublicKeyParameters> keys)
    {
        if (signed?.CanonicalJson is not { Length: > 0 } data || signed.KeyId is null) return null;
        if (!keys.TryGetValue(signed.KeyId, out var key)) return null;
        byte[] signature;
        try { signature = Convert.FromBase64String(signed.SignatureB64 ?? ""); }
        catch (FormatException) { return null; }
        if (!Verify(key, data, signature)) return null;
        var entitlement = RequireCompleteLegacyEntitlement(signed.Entitlement);
        return entitlement is not null
               && string.Equals(entitlement.MachineFingerprint, machineFingerprint, StringComparison.Ordinal)
            ? entitlement
            : null;
    }

    /// <summary>
    /// Returns false on a bad signature; the signer is built fresh per call, so no state is shared
    /// between verifications.
    /// </summary>
    private static bool Verify(Ed25519PublicKeyParameters k, byte[] data, byte[] sig)
    {
        var v = new Ed25519Signer();
        v.Init(false, k);
        v.BlockUpdate(data, 0, data.Length);
        return v.VerifySignature(sig);
    }
}
