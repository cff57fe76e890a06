using System;
using System.Globalization;
using StratumWin.Model;

namespace StratumWin.Licensing
{
    public static partial class LicensingConfig
    {
        /// <summary>The running Windows version, as sent with every request.</summary>
        public static string OsVersion => Environment.OSVersion.Version.ToString();

        /// <summary>The build's release date (<see cref="AppInfo.ReleaseDate"/>) in UTC, or null when unreadable.</summary>
        private static DateTime? ComputeBuildReleaseDate() =>
            DateTime.TryParse(AppInfo.ReleaseDate, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : null;

        /// <summary>
        /// The machine's name as the account lists it: the host name (this computer's when none is
        /// given), the fallback when there is none, followed by the Windows version.
        /// </summary>
        internal static string MachineLabelFor(string? hostName, string fallback, string osVersion)
        {
            var host = hostName ?? Environment.MachineName;
            var name = string.IsNullOrWhiteSpace(host) ? fallback : host.Trim();
            return string.IsNullOrEmpty(osVersion) ? name : name + " (" + osVersion + ")";
        }
    }
}
