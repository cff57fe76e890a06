using System.Text;

namespace StratumWin.Licensing;

/// <summary>The API keys of the cloud providers a person answers with: one Credential Manager entry per
/// provider id, kept beside the licence key through the same store (and its test directory,
/// <see cref="LicenseCredentialStore.DirectoryOverride"/>).</summary>
public static class ProviderCredentialStore
{
    /// <summary>Fixed user name, so each write replaces the provider's one entry.</summary>
    private const string UserName = "api_key";

    private static string Target(string providerId) => LicensingConfig.CredentialTarget + ".provider." + providerId;

    /// <summary>Whether a key is stored for the provider.</summary>
    public static bool HasKey(string providerId) => Load(providerId) is not null;

    /// <summary>The provider's stored key; null when none is stored or it cannot be read.</summary>
    public static string? Load(string providerId)
    {
        var raw = LicenseCredentialStore.ReadRaw(Target(providerId));
        if (raw.ThrewUnexpectedly) return null;
        var lookup = LicenseCredentialStore.Interpret(raw.Ok, raw.Win32Error, raw.Blob);
        return lookup.State == LicenseCredentialStore.KeyLookupState.Found && lookup.Key.Length > 0 ? lookup.Key : null;
    }

    /// <summary>Stores the provider's key; false on a failed write.</summary>
    public static bool Save(string providerId, string key) =>
        LicenseCredentialStore.WithCredential(Target(providerId), UserName, Encoding.UTF8.GetBytes(key));
}
