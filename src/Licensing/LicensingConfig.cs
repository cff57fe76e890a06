/*
 * Holds the licensing settings: fixed constants for identity, signature policy, timing and links,
 * plus a few values computed from helper calls. Expression-bodied properties are recomputed on
 * every read, while BuildReleaseDate and the key table are built once at type initialization.
 */
using System;
using System.Collections.Generic;

namespace StratumWin.Licensing
{
    public static partial class LicensingConfig
    {
        internal const string ProductionApiBaseUrl = "https://api.contoso.example";
        /// <summary>
        /// Not cached; each read calls the helper again.
        /// </summary>
        public static string ApiBaseUrl => ie.bmd.dw();

        public const string BundleIdentifier = "com.cyritro.stratum";
        public const SignatureCheckMode SignatureCheck = SignatureCheckMode.RequireSigned;
        public const string TeamIdentifier = "ZENNOLIO LLC";

        public const string FingerprintVersion = "stratum-machine-fingerprint-v1";

        public const string CredentialTarget = "com.cyritro.stratum.licensing";

        /// <summary>
        /// With a 12-hour validation interval, the 14-day grace window spans 28 scheduled checks.
        /// </summary>
        public static readonly TimeSpan OfflineGracePeriod = TimeSpan.FromDays(14);
        public static readonly TimeSpan PeriodicValidationInterval = TimeSpan.FromHours(12);
        /// <summary>
        /// These timing values are plain numbers of seconds: 300 is five minutes and 20 is twenty
        /// seconds.
        /// </summary>
        public const double ProvisionalSyncSeconds = 300;
        public const int FailureRecheckDelaySeconds = 20;

        public const string EulaUrl = "https://contoso.example/eula/";
        public const string DownloadUrl = "https://contoso.example/download/";
        public const string FallbackSupportEmail = "support@contoso.example";

        public static readonly TimeSpan AppcastFetchTimeout = TimeSpan.FromSeconds(15);

        public static string UserAgent => ie.bmd.dZ() + AppVersion + ie.bmd.dz();

        public static string MachineLabel => MachineLabelFor(hostName: null, ie.bmd.dP(), OsVersion);

        public const string Platform = "Windows";

        public static string AppVersion => ie.bmd.EA();

        public static readonly DateTime? BuildReleaseDate = ComputeBuildReleaseDate();

        public const string BundledEulaVersion = "1.1";

        public const string EntitlementSignatureAlg = "Ed25519";
        public const string EntitlementKeyId = "stratum-ed25519-v1";
        /// <summary>
        /// Maps key identifiers to Base64 public keys and holds exactly one entry.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> EntitlementPublicKeysB64 =
            new Dictionary<string, string>
            {
                [ie.bmd.cna()] = ie.bmd.cnb(),
            };
    }
}
