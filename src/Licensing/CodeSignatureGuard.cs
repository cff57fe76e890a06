/*
 * Checks that the running program's own files carry a valid Authenticode signature from a pinned
 * publisher, and defines the entitlement records the licensing code passes around. Verify picks a
 * mode and gathers the executing assembly plus the native bridge DLL beside it. Each image then
 * goes through a per-image check built from a WinVerifyTrust status probe and a certificate
 * reader. In enforce mode DecideAcrossImages folds the per-image verdicts into one result and
 * stops at the first tampered image; in observe mode an observation is emitted and the result is
 * skipped. The internal overloads take the probe, extractor and emitter as delegates, so the
 * decision logic runs without the Windows calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Stratum.Diagnostics;
using Stratum.Security;

namespace StratumWin.Licensing;

public static partial class CodeSignatureGuard
{
    /// <summary>
    /// Reasons carried by Skipped results, each naming why no pass or fail verdict was reached.
    /// </summary>
    internal const string OffReason = "self-check is off (LicensingConfig.SignatureCheck)";
    internal const string ObservingReason = "self-check is observing only — it cannot block";
    internal const string NoPinReason = "no publisher pinned (LicensingConfig.TeamIdentifier is null)";
    internal const string PlatformReason = "Authenticode is unavailable on this platform";

    /// <summary>
    /// Name of the environment variable that ReadModeEnvironment reads; ResolveMode only consults
    /// its value when the compiled-in mode is Off.
    /// </summary>
    internal const string ModeEnvironmentVariable = "STRATUM_SIGNATURE_CHECK";

    internal const bool SignedRelease = true;

    /// <summary>
    /// ClassifyTrustStatus maps this status alone to Tampered; zero is Valid and every other
    /// status, this next constant included, falls to NoSignature.
    /// </summary>
    internal const int TrustEBadDigest = unchecked((int)0x80096010);

    internal const int TrustENoSignature = unchecked((int)0x800b0100);

    /// <summary>
    /// PrimaryImagePaths adds this file from the assembly's directory without checking that it
    /// exists, so its absence is left to the per-image check.
    /// </summary>
    internal const string NativeBridgeFileName = "StratumBridge.dll";

    /// <summary>
    /// Computed at most once per process: the SHA-256 of the executing assembly's file as lowercase
    /// hex, or null when the location is empty, the file is missing or reading fails.
    /// </summary>
    private static readonly Lazy<string?> _runningBuildHash = new(() =>
    {
        try
        {
            var path = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            using var stream = File.OpenRead(path);
            return System.Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
        }
        catch
        {
            return null;
        }
    });

    /// <summary>
    /// The same action identifier goes to both WinVerifyTrust calls in StateActionErrors, the
    /// verify step and the close step.
    /// </summary>
    private static readonly System.Guid WinTrustActionGenericVerifyV2 = new("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

    /// <summary>
    /// Values written into WINTRUST_DATA: no UI, no revocation checking, the file member of the
    /// union, and the verify and close state actions used as a pair.
    /// </summary>
    private const uint WtdUiNone = 2;
    private const uint WtdRevokeNone = 0;
    private const uint WtdChoiceFile = 1;
    private const uint WtdStateActionVerify = 1;
    private const uint WtdStateActionClose = 2;
    internal const uint WtdSaferFlag = 0x100;
    private const uint WtdCacheOnlyUrlRetrieval = 0x1000;
    /// <summary>
    /// The only provider flag passed, limiting URL retrieval to the local cache.
    /// </summary>
    internal const uint VerifyProvFlags = WtdCacheOnlyUrlRetrieval;

    /// <summary>
    /// The Guid is marshaled as a pointer to the structure, matching the native signature that
    /// takes the action ID by reference.
    /// </summary>
    [DllImport("wintrust.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int WinVerifyTrust(System.IntPtr hwnd,
        [MarshalAs(UnmanagedType.LPStruct)] System.Guid pgActionID,
        System.IntPtr pWVTData);

    /// <summary>
    /// Order matters: an Off mode skips before the platform test, and only on Windows are the
    /// pinned team identifier and the primary image paths handed to the mode-aware overload.
    /// </summary>
    public static CodeSignatureResult Verify()
    {
        var mode = EffectiveMode;
        if (mode == SignatureCheckMode.Off) return CodeSignatureResult.Skipped(OffReason);
        if (!OperatingSystem.IsWindows()) return CodeSignatureResult.Skipped(PlatformReason);
        return Verify(mode, StratumProductIdentity.Current.TeamIdentifier, PrimaryImagePaths());
    }

    /// <summary>
    /// The compiled-in mode passed here is Enforce, so ResolveMode returns it without looking at
    /// the environment value.
    /// </summary>
    private static SignatureCheckMode EffectiveMode
        => ResolveMode(SignatureCheckMode.Enforce, ReadModeEnvironment());

    /// <summary>
    /// An environment value can only lift Off to Observe, never to Enforce. Example: compiledIn Off
    /// with " observe " gives Observe after trimming and a case-insensitive compare, while
    /// "enforce" or null gives Off; any other compiledIn is returned as is.
    /// </summary>
    internal static SignatureCheckMode ResolveMode(SignatureCheckMode compiledIn, string? environment)
    {
        if (compiledIn != SignatureCheckMode.Off) return compiledIn;
        return string.Equals(environment?.Trim(), SignatureCheckMode.Observe.ToString(), StringComparison.OrdinalIgnoreCase)
            ? SignatureCheckMode.Observe
            : SignatureCheckMode.Off;
    }

    private static string? ReadModeEnvironment()
    {
        // A failed environment read becomes null, which ResolveMode treats as no override.
        try { return Environment.GetEnvironmentVariable(ModeEnvironmentVariable); }
        catch { return null; }
    }

    /// <summary>
    /// Always runs in Enforce mode with the real Windows probe and extractor, bypassing the
    /// environment and the Off check.
    /// </summary>
    internal static CodeSignatureResult Verify(string? publisher, IReadOnlyList<string> imagePaths)
    {
        if (!OperatingSystem.IsWindows()) return CodeSignatureResult.Skipped(PlatformReason);
        return Verify(SignatureCheckMode.Enforce, publisher, imagePaths);
    }

    [SupportedOSPlatform("windows")]
    private static CodeSignatureResult Verify(
        SignatureCheckMode mode, string? publisher, IReadOnlyList<string> imagePaths)
    {
        // Wires the production pieces: StateActionErrors as the trust-status probe, readIdentity
        // as the certificate extractor with strict certificate handling on, and the diagnostics
        // emitter for observe mode.
        return Verify(
            mode, publisher, imagePaths,
            image => ApplyStrategyReporting(publisher, image, StateActionErrors, readIdentity, true),
            CodeSignatureDiagnostics.EmitOutcomeEvent);
    }

    /// <summary>
    /// Takes the per-image check and the emitter as delegates so callers can supply their own. Off
    /// skips, Observe reports without judging, and any other mode enforces.
    /// </summary>
    internal static CodeSignatureResult Verify(
        SignatureCheckMode mode,
        string? publisher,
        IReadOnlyList<string> imagePaths,
        Func<string, ImageVerification> verifyImage,
        Action<CodeSignatureObservation> emit)
    {
        switch (mode)
        {
            case SignatureCheckMode.Off:
                return CodeSignatureResult.Skipped(OffReason);
            case SignatureCheckMode.Observe:
                var observation = ObservePrimaryImage(publisher, imagePaths, verifyImage);
                try { emit(observation); }
                catch { /* diagnostics never change the verdict */ }
                // The result is skipped whatever the observation found, so observe mode can never
                // fail the check.
                return CodeSignatureResult.Skipped(ObservingReason);
            default:
                // Without a pinned publisher there is nothing to compare a certificate against, so
                // enforcement skips before any image is touched.
                if (string.IsNullOrWhiteSpace(publisher)) return CodeSignatureResult.Skipped(NoPinReason);
                return DecideAcrossImages(imagePaths, image => verifyImage(image).Verdict);
        }
    }

    /// <summary>
    /// A Tampered verdict from any image wins at once and later images are not checked. Example:
    /// [exe Valid, bridge Skipped "x"] gives Valid; [exe Skipped "a", bridge Skipped "b"] gives
    /// Skipped "b", because each non-valid result overwrites the saved reason; an empty list skips
    /// without calling the delegate.
    /// </summary>
    internal static CodeSignatureResult DecideAcrossImages(
        IReadOnlyList<string> imagePaths,
        Func<string, CodeSignatureResult> verifyImage)
    {
        if (imagePaths.Count == 0) return CodeSignatureResult.Skipped("no images to check");

        var anyValid = false;
        var firstSkip = "nothing to check";
        foreach (var image in imagePaths)
        {
            var result = verifyImage(image);
            if (result.Kind == CodeSignatureResult.ResultKind.Tampered) return result;
            if (result.Kind == CodeSignatureResult.ResultKind.Valid) anyValid = true;
            else firstSkip = result.Reason;
        }

        return anyValid ? CodeSignatureResult.Valid() : CodeSignatureResult.Skipped(firstSkip);
    }

    /// <summary>
    /// Three-way outcome of a WinVerifyTrust status as produced by ClassifyTrustStatus.
    /// </summary>
    internal enum SigningCertificateVerdict { Valid, Tampered, NoSignature }

    /// <summary>
    /// Returns a raw WinVerifyTrust status for a file path; StateActionErrors is the production
    /// implementation.
    /// </summary>
    internal delegate int AuthenticodeStatePresenceProbe(string path);

    /// <summary>
    /// Reads the signer's identity from a file; readIdentity is the production implementation.
    /// </summary>
    internal delegate SigningCertificateIdentity SigningCertificateExtractor(string path);

    /// <summary>
    /// Convenience form that keeps only the verdict from ApplyStrategyReporting and drops the
    /// observation; strict certificate handling defaults to off here.
    /// </summary>
    internal static CodeSignatureResult ApplyStrategy(
        string? publisher,
        string path,
        AuthenticodeStatePresenceProbe probe,
        SigningCertificateExtractor extractor,
        bool strictCertificate = false)
        => ApplyStrategyReporting(publisher, path, probe, extractor, strictCertificate).Verdict;

    /// <summary>
    /// Example: 0 gives Valid, TrustEBadDigest gives Tampered, and TrustENoSignature or any other
    /// failure code gives NoSignature.
    /// </summary>
    internal static SigningCertificateVerdict ClassifyTrustStatus(int status)
    {
        if (status == TrustEBadDigest) return SigningCertificateVerdict.Tampered;
        if (status == 0) return SigningCertificateVerdict.Valid;
        return SigningCertificateVerdict.NoSignature;
    }

    internal readonly record struct SigningCertificateIdentity(
        string? Subject,
        string? CommonName,
        string? Organization);

    /// <summary>
    /// Pairs the verdict used by enforce mode with the observation used by observe mode for one
    /// image.
    /// </summary>
    internal readonly record struct ImageVerification(
        CodeSignatureResult Verdict,
        CodeSignatureImageObservation Observation);

    /// <summary>
    /// Keeps only letters and digits and uppercases them, so punctuation, spaces and case don't
    /// affect matching. Example: "ab-12 c" becomes "AB12C"; null or empty becomes "".
    /// </summary>
    internal static string NormalizeIdentifier(string? value)
    {
        if (string.IsNullOrEmpty(value)) return "";
        return new string([.. value.Where(static ch => char.IsLetterOrDigit(ch))]).ToUpperInvariant();
    }

    /// <summary>
    /// A pin that normalizes to empty matches everything. Otherwise the normalized publisher or the
    /// normalized organization must equal the normalized pin exactly.
    /// </summary>
    internal static bool IdentifierMatches(string? pinned, string? publisher, string? organization)
    {
        var expected = NormalizeIdentifier(pinned);
        if (expected.Length == 0) return true;

        return NormalizeIdentifier(publisher) == expected
            || NormalizeIdentifier(organization) == expected;
    }

    /// <summary>
    /// Walks a distinguished name attribute by attribute and returns the first value whose key
    /// matches case-insensitively. Example: for CN=Foo, O="Bar, Baz" and attribute O it skips ", "
    /// after Foo, reads key O, and returns Bar, Baz from inside the quotes. A missing '=' or an
    /// unclosed quote ends the walk with null.
    /// </summary>
    internal static string? DescribeDistinguishedName(string? distinguishedName, string attribute)
    {
        if (string.IsNullOrEmpty(distinguishedName)) return null;

        var i = 0;
        while (i < distinguishedName.Length)
        {
            while (i < distinguishedName.Length && (distinguishedName[i] == ',' || distinguishedName[i] == ' ')) i++;
            var equals = distinguishedName.IndexOf('=', i);
            if (equals < 0) break;

            string key = distinguishedName[i..equals].Trim();
            i = equals + 1;

            string value;
            // A quoted value runs to the next quote and may contain commas; unlike an unquoted
            // value it is not trimmed.
            if (i < distinguishedName.Length && distinguishedName[i] == '"')
            {
                var close = distinguishedName.IndexOf('"', i + 1);
                if (close < 0) break;
                value = distinguishedName[(i + 1)..close];
                i = close + 1;
            }
            else
            {
                var comma = distinguishedName.IndexOf(',', i);
                if (comma < 0) comma = distinguishedName.Length;
                value = distinguishedName[i..comma].Trim();
                // The cursor stops on the comma, which the separator-skipping loop at the top of
                // the next pass consumes.
                i = comma;
            }

            if (string.Equals(key, attribute, StringComparison.OrdinalIgnoreCase)) return value;
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private static SigningCertificateIdentity readIdentity(string path)
    {
        // Takes the signer certificate from the file's Authenticode signature and wraps it so the
        // name helpers below can be used; the wrapper is disposed on return.
        using var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));

        // Falls back to parsing CN out of the subject when the simple name comes back blank.
        var simpleName = certificate.GetNameInfo(X509NameType.SimpleName, forIssuer: false);
        if (string.IsNullOrWhiteSpace(simpleName))
            simpleName = DescribeDistinguishedName(certificate.Subject, "CN");

        var organization = DescribeDistinguishedName(certificate.Subject, "O");

        // Blank subject, common name and organization are all stored as null so later comparisons
        // see no value rather than whitespace.
        return new SigningCertificateIdentity(
            string.IsNullOrWhiteSpace(certificate.Subject) ? null : certificate.Subject,
            string.IsNullOrWhiteSpace(simpleName) ? null : simpleName,
            string.IsNullOrWhiteSpace(organization) ? null : organization);
    }

    public static string? RunningBuildHash => _runningBuildHash.Value;

    /// <summary>
    /// Produces at most two entries: the assembly path, then the bridge DLL in the same directory,
    /// or in AppContext.BaseDirectory when the assembly location is empty. Any exception leaves
    /// whatever was already added.
    /// </summary>
    internal static IReadOnlyList<string> PrimaryImagePaths()
    {
        var paths = System.Linq.Enumerable.ToList(new List<string>());
        try
        {
            var executable = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var directory = string.IsNullOrEmpty(executable) ? AppContext.BaseDirectory
                                                             : Path.GetDirectoryName(executable);
            if (!string.IsNullOrEmpty(executable)) paths.Add(executable);
            if (!string.IsNullOrEmpty(directory))
                paths.Add(Path.Combine(directory, NativeBridgeFileName));
        }
        catch
        {
            // No image paths is handled below; the self-check never escalates.
        }

        return paths;
    }

    private static string FileName(string? path)
    {
        // Returns the input unchanged when GetFileName throws.
        try { return Path.GetFileName(path) ?? path!; }
        catch { return path!; }
    }

    /// <summary>
    /// Runs WinVerifyTrust in two steps on unmanaged copies of the structures and returns the
    /// status of the verify step. The close step's status is ignored.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static int StateActionErrors(string path)
    {
        var fileInfoSize = Marshal.SizeOf<WINTRUST_FILE_INFO>();
        var trustSize = Marshal.SizeOf<WINTRUST_DATA>();
        IntPtr pathPointer = IntPtr.Zero;
        IntPtr verifyStatePointer = IntPtr.Zero;
        IntPtr managedFileInfo = IntPtr.Zero;

        try
        {
            // The path string, the file-info block and the trust data are each allocated here and
            // freed in the finally block even if a call throws.
            pathPointer = Marshal.StringToHGlobalUni(path);
            managedFileInfo = Marshal.AllocHGlobal(fileInfoSize);
            Marshal.StructureToPtr(new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)fileInfoSize,
                pcwszFilePath = pathPointer,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero,
            }, managedFileInfo, fDeleteOld: false);

            var trust = new WINTRUST_DATA
            {
                cbStruct = (uint)trustSize,
                dwUIChoice = WtdUiNone,
                fdwRevocationChecks = WtdRevokeNone,
                dwUnionChoice = WtdChoiceFile,
                pFile = managedFileInfo,
                dwStateAction = WtdStateActionVerify,
                dwProvFlags = VerifyProvFlags,
            };

            verifyStatePointer = Marshal.AllocHGlobal(trustSize);
            Marshal.StructureToPtr(trust, verifyStatePointer, fDeleteOld: false);
            var result = WinVerifyTrust(IntPtr.Zero, WinTrustActionGenericVerifyV2, verifyStatePointer);
            // The verify call writes the provider state handle into the unmanaged block, so the
            // structure is read back before switching to the close action; closing with the old
            // copy would pass an empty handle and leave the state unreleased.
            trust = Marshal.PtrToStructure<WINTRUST_DATA>(verifyStatePointer);

            // Release the provider state allocated by the verify action.
            trust.dwStateAction = WtdStateActionClose;
            Marshal.StructureToPtr(trust, verifyStatePointer, fDeleteOld: false);
            WinVerifyTrust(IntPtr.Zero, WinTrustActionGenericVerifyV2, verifyStatePointer);
            return result;
        }
        finally
        {
            // Freed in reverse order of allocation, and only those allocations that happened
            // before any failure.
            if (verifyStatePointer != IntPtr.Zero) Marshal.FreeHGlobal(verifyStatePointer);
            if (managedFileInfo != IntPtr.Zero) Marshal.FreeHGlobal(managedFileInfo);
            if (pathPointer != IntPtr.Zero) Marshal.FreeHGlobal(pathPointer);
        }
    }

    /// <summary>
    /// Field order and types follow the native WINTRUST_DATA layout, and cbStruct is set from the
    /// marshaled size; reordering fields would break the call.
    /// </summary>
    private struct WINTRUST_DATA
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public uint dwUIChoice;
        public uint fdwRevocationChecks;
        public uint dwUnionChoice;
        public IntPtr pFile;
        public uint dwStateAction;
        /// <summary>
        /// Filled by the verify action and needed by the close action.
        /// </summary>
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public uint dwProvFlags;
        public uint dwUIContext;
        public IntPtr pSignatureSettings;
    }

    private struct WINTRUST_FILE_INFO
    {
        public uint cbStruct;
        public IntPtr pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }
}

/// <summary>
/// Deserialized license record; properties marked JsonRequired must be present in the JSON or
/// System.Text.Json deserialization throws.
/// </summary>
public sealed class Entitlement
{
    [System.Text.Json.Serialization.JsonRequired]
    public string LicenseId { get; set; } = string.Empty;
    [System.Text.Json.Serialization.JsonRequired]
    public string MachineFingerprint { get; set; } = string.Empty;
    public LicenseEdition Edition { get; set; }
    [System.Text.Json.Serialization.JsonRequired]
    public string[] Features { get; set; } = [];
    public string? LicenseType { get; set; }
    public string? Email { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public DateTime? UpdatesUntil { get; set; }
    [System.Text.Json.Serialization.JsonRequired]
    public bool MachineActivated { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
    [System.Text.Json.Serialization.JsonRequired]
    public bool EulaAccepted { get; set; }
    public string? EulaVersion { get; set; }
    public DateTime? IssuedAt { get; set; }

    public DateTime? SignatureExpiresAt { get; set; }

    /// <summary>
    /// Recomputed from Edition and Features on each access, and left out of serialization so it
    /// never appears in the JSON.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public HashSet<LicenseFeature> FeatureSet => LicensingEnumMaps.Granted(Edition, Features);
}

/// <summary>
/// Keeps the parsed entitlement alongside the exact canonical JSON bytes, the base64 signature and
/// the key identifier, storing what the constructor is given without checking any of it.
/// </summary>
public sealed class SignedEntitlement
{
    public Entitlement Entitlement { get; }
    public byte[] CanonicalJson { get; }
    public string SignatureB64 { get; }
    public string KeyId { get; }

    public SignedEntitlement(Entitlement entitlement, byte[] canonicalJson, string signatureB64, string keyId)
    {
        Entitlement = entitlement;
        CanonicalJson = canonicalJson;
        SignatureB64 = signatureB64;
        KeyId = keyId;

    }
}
