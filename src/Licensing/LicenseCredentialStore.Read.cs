using System;
using System.IO;

namespace StratumWin.Licensing;

public static partial class LicenseCredentialStore
{
    /// <summary>
    /// Test injection point, as <see cref="LicenseCache.DirectoryOverride"/>: when set, every
    /// credential (the key and the provisional-trial record) is a file in this directory instead of
    /// a Credential Manager entry. Internal, so shipping code never redirects the store.
    /// </summary>
    internal static string DirectoryOverride { get; set; }

    /// <summary>Reads the license key, telling "none stored" apart from "could not be read".</summary>
    public static KeyLookup Read()
    {
        var raw = ReadRaw(LicenseInterop.LicenseCredentialTarget);
        return raw.ThrewUnexpectedly ? KeyLookup.Unreadable(0) : Interpret(raw.Ok, raw.Win32Error, raw.Blob);
    }

    private static string OverridePath(string directory, string target) =>
        Path.Combine(directory, target + ".credential");

    /// <summary>The override's read, in the shape of the Win32 one (a missing file is ERROR_NOT_FOUND).</summary>
    private static (bool Ok, int Win32Error, byte[] Blob, bool ThrewUnexpectedly) ReadOverride(string directory, string target)
    {
        try
        {
            var path = OverridePath(directory, target);
            return File.Exists(path) ? (true, 0, File.ReadAllBytes(path), false) : (false, ERROR_NOT_FOUND, null, false);
        }
        catch (Exception)
        {
            return (false, 0, null, true);
        }
    }

    private static bool WriteOverride(string directory, string target, byte[] blob)
    {
        try
        {
            Directory.CreateDirectory(directory);
            File.WriteAllBytes(OverridePath(directory, target), blob);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool DeleteOverride(string directory, string target)
    {
        try
        {
            File.Delete(OverridePath(directory, target));
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
