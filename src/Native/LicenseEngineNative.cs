/*
 * Wraps licensing decisions the engine makes over its C ABI: installing and clearing a signed
 * license, comparing trust keys, and time-based checks of expiry and the floored clock. Dates
 * cross the boundary as Unix seconds in a double, with a missing DateTime sent as NaN, and UTC
 * results are rebuilt from the engine's seconds. Integer results are read as booleans, where any
 * nonzero value means true. ServerFailureKind crosses as the integer given by its declaration
 * order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native {
    /// The license decisions the engine makes, over its C ABI.
    public static partial class LicenseEngineNative {
        private const string Dll = "StratumBridge";
        /// <summary>
        /// A null wireCode is marshalled as a null pointer.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_failure_reaches_no_server(
            int kind, int httpStatus, [MarshalAs(UnmanagedType.LPUTF8Str)] string? wireCode);
        /// <summary>
        /// Takes both the local time and the floored time, each in Unix seconds, with wake passed
        /// as an integer.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_revalidation_is_due(
            int wake, double localNowUnix, double flooredNowUnix,
            double lastValidatedAtUnix, double expiresAtUnix, double intervalSeconds);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern double stratum_license_revalidation_tick_seconds();
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern double stratum_license_floored_now(
            double nowUnix, double lastServerTimeUnix, double issuedAtUnix);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_expired_since_last_validation(
            double expiresAtUnix, double lastValidatedAtUnix, double nowUnix);
        /// <summary>
        /// Returns the floored time through the out parameter together with its integer verdict.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_offline_grace(
            double nowUnix, double issuedAtUnix, double lastValidatedAtUnix,
            double lastServerTimeUnix, double periodSeconds, out double flooredNowUnix);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_signed_already_expired(
            double expiresAtUnix, double issuedAtUnix);
        /// <summary>
        /// The canonical license bytes travel as base64 text, and all four strings are marshalled
        /// as UTF-8.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_install(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string canonicalB64,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string signatureB64,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string keyId,
            [MarshalAs(UnmanagedType.LPUTF8Str)] string fingerprint);
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern void stratum_license_clear();
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_held();
        /// <summary>
        /// Receives the keys dictionary serialized as one JSON object.
        /// </summary>
        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        private static extern int stratum_license_keys_match(
            [MarshalAs(UnmanagedType.LPUTF8Str)] string keysJson);

        /// Hands an install to the engine; true when it was accepted.
        public static bool Install(byte[] canonicalJson, string signatureB64,
                                   string keyId, string fingerprint)
            => stratum_license_install(
                Convert.ToBase64String(canonicalJson), signatureB64,
                keyId, fingerprint) != 0;

        /// Clears the recorded install.
        public static void Clear() => stratum_license_clear();

        /// Whether a valid install is in force.
        public static bool Held => stratum_license_held() != 0;

        /// Whether the engine's trust store matches the given keys.
        public static bool KeysMatch(IReadOnlyDictionary<string, string> keys)
            => stratum_license_keys_match(JsonSerializer.Serialize(keys)) != 0;

        /// <summary>
        /// A missing date reaches the engine as NaN, and the engine decides what that means.
        /// </summary>
        public static bool SignedAlreadyExpired(DateTime? expiresAt, DateTime? issuedAt)
            => stratum_license_signed_already_expired(Unix(expiresAt),
                Unix(issuedAt)) != 0;

        /// A time as Unix seconds for the engine; no time is NaN.
        internal static double Unix(DateTime? time)
            => time is { } t ? (t.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds : double.NaN;

        /// A UTC time from the engine's Unix seconds.
        private static DateTime FromUnix(double seconds)
            => DateTime.UnixEpoch.AddSeconds(seconds);

        /// <summary>
        /// Pairs a floored time with a within-grace flag.
        /// </summary>
        public readonly record struct OfflineGraceVerdict(
            DateTime Now, bool WithinGrace);
        public enum RevalidationTrigger { Tick, Wake }
        /// <summary>
        /// The cast sends Transport as 0, Http as 1, Decoding as 2 and Backend as 3, so reordering
        /// these members changes what the engine receives.
        /// </summary>
        public enum ServerFailureKind { Transport, Http, Decoding, Backend }

        /// <summary>
        /// The value is fetched from the engine on each read, not cached.
        /// </summary>
        public static TimeSpan RevalidationTick
            => TimeSpan.FromSeconds(stratum_license_revalidation_tick_seconds());

        /// <summary>
        /// Times go through ToUniversalTime in Unix, so a DateTime of Unspecified kind is treated
        /// as local time, and the result comes back with Utc kind because it is built from
        /// DateTime.UnixEpoch.
        /// </summary>
        public static DateTime FlooredNow(DateTime now, DateTime? lastServerTime,
                                          DateTime? issuedAt)
            => FromUnix(stratum_license_floored_now(
                Unix(now),
                Unix(lastServerTime), Unix(issuedAt)));

        /// <summary>
        /// A missing expiry or last-validation time reaches the engine as NaN.
        /// </summary>
        public static bool ExpiredSinceLastValidation(
                DateTime? expiresAt, DateTime? lastValidatedAt, DateTime now)
            => stratum_license_expired_since_last_validation(
                Unix(expiresAt), Unix(lastValidatedAt),
                Unix(now)) != 0;

        /// <summary>
        /// httpStatus is passed whatever the kind is, so the engine decides whether it is relevant.
        /// </summary>
        public static bool FailureReachesNoServer(
                ServerFailureKind kind, int httpStatus, string? wireCode)
            => stratum_license_failure_reaches_no_server((int)kind, httpStatus, wireCode) != 0;
    }
}
