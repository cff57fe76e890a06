using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StratumWin.Licensing;

/// <summary>
/// Reads and writes the license key in Windows Credential Manager (the same backend
/// as Credential Locker). One generic credential entry, no per-device binding.
/// </summary>
public static partial class LicenseCredentialStore
{
    // Win32 Credential Manager type constant. 2 (CRED_TYPE_DOMAIN_PASSWORD) would put
    // the entry under a different view in Credential Manager UI, so target
    // specifically the generic credential type.
    private const uint CRED_TYPE_GENERIC = 1;
    /// <summary>
    /// Persisting per local machine keeps the key across logon sessions on this machine without
    /// roaming it to other machines.
    /// </summary>
    private const uint CRED_PERSIST_LOCAL_MACHINE = 2;
    /// <summary>
    /// Fixed user name, so every write replaces the same single generic entry for the target.
    /// </summary>
    private const string UserName = "license_key";

    // ERROR_NOT_FOUND is raised when Load/Delete run against an empty Credential
    // Locker — a normal state for never-paid / post-Clear users, not a transient
    // error.
    private const int ERROR_NOT_FOUND = 1168;

    /// <summary>
    /// Outcome of reading the license key. Deliberately three-way rather than a
    /// nullable string: a caller must be able to tell "there is no key" (a fresh
    /// install — show the subscribe screen) apart from "the key exists but could
    /// not be read right now" (must NOT show the subscribe screen).
    /// </summary>
    public enum KeyLookupState
    {
        /// <summary>The blob was read and decoded. <see cref="KeyLookup.Key"/> is set.</summary>
        Found,

        /// <summary>Positively no license key: the Credential Locker entry does not exist
        /// (<c>ERROR_NOT_FOUND</c>). A fresh install.</summary>
        Absent,

        /// <summary>A key may exist but could not be read right now — Win32 failure,
        /// marshalling failure, or an empty or undecodable blob. Retry
        /// later; never report this as a trial expiry.</summary>
        Unreadable,
    }

    /// <summary>Immutable outcome of one license-key read.</summary>
    public readonly record struct KeyLookup(KeyLookupState State, string Key, int Error)
    {
        /// <summary>
        /// Error is 0 for Found and Absent; only Unreadable carries a Win32 error, and even then it
        /// is 0 for blob or decode failures.
        /// </summary>
        public static KeyLookup Found(string key) => new KeyLookup(KeyLookupState.Found, key, 0);

        public static KeyLookup Absent() => new KeyLookup(KeyLookupState.Absent, null, 0);

        public static KeyLookup Unreadable(int error) => new KeyLookup(KeyLookupState.Unreadable, null, error);
    }

    [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredRead(string target, uint type, uint flags, out IntPtr credential);

    [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredWrite(ref CREDENTIAL credential, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredDelete(string target, uint type, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredFree")]
    private static extern void CredFree(IntPtr buffer);

    /// <summary>
    /// Writes <paramref name="key"/> under the app's credential target.
    /// Returns <c>true</c> on success, <c>false</c> on a Win32 failure.
    /// </summary>
    public static bool Save(string key)
    {
        // The key is stored as UTF-8 bytes, which is the encoding Interpret decodes with; a null
        // key throws here before any native memory is allocated.
        return WithCredential(LicenseInterop.LicenseCredentialTarget, UserName, Encoding.UTF8.GetBytes(key));
    }

    /// <summary>
    /// Performs the Win32 credential write for the given target, user name and blob.
    /// </summary>
    internal static bool WithCredential(string target, string userName, byte[] blobBytes)
    {
        if (DirectoryOverride is { } directory) return WriteOverride(directory, target, blobBytes);
        IntPtr targetPtr = Marshal.StringToCoTaskMemUni(target);
        IntPtr userPtr = Marshal.StringToCoTaskMemUni(userName);
        // Allocated even for a zero-length key, so the blob pointer is never null when CredWrite
        // runs.
        IntPtr blobPtr = Marshal.AllocCoTaskMem(blobBytes.Length);
        try
        {
            Marshal.Copy(blobBytes, 0, blobPtr, blobBytes.Length);

            var credential = new CREDENTIAL
            {
                Type = CRED_TYPE_GENERIC,
                TargetName = targetPtr,
                CredentialBlobSize = (uint)blobBytes.Length,
                CredentialBlob = blobPtr,
                Persist = CRED_PERSIST_LOCAL_MACHINE,
                UserName = userPtr,
            };
            // Flags 0 means a plain write that overwrites any existing entry for the same target
            // and type.
            return CredWrite(ref credential, 0);
        }
        catch
        {
            // Managed failures (marshalling, copying) are reported the same way as a Win32
            // failure: false.
            return false;
        }
        finally
        {
            // CredWrite copies the blob/target/user — safe to free locally.
            Marshal.FreeCoTaskMem(targetPtr);
            Marshal.FreeCoTaskMem(userPtr);
            Marshal.FreeCoTaskMem(blobPtr);
        }
    }

    /// <summary>
    /// Decodes one Credential Locker read into a <see cref="KeyLookup"/>. Pure —
    /// no Win32 — so the success / not-found / error branches and the
    /// empty-or-undecodable blob case are unit-testable without touching the real
    /// store.
    /// </summary>
    public static KeyLookup Interpret(bool ok, int win32Error, byte[] blob)
    {
        // Only ERROR_NOT_FOUND counts as a definite "no key"; every other error code keeps the
        // caller from showing the subscribe screen.
        if (!ok)
        {
            // Not-found is a normal negative answer (empty locker), not a failure —
            // anything else means we genuinely don't know, and must say so.
            return win32Error == ERROR_NOT_FOUND ? KeyLookup.Absent() : KeyLookup.Unreadable(win32Error);
        }
        // An entry with an empty blob exists but holds no usable key, so it is Unreadable rather
        // than Absent.
        if (blob is null || blob.Length == 0)
        {
            return KeyLookup.Unreadable(0);
        }
        try
        {
            return KeyLookup.Found(Encoding.UTF8.GetString(blob));
        }
        catch
        {
            // An undecodable blob is not a positive "no key" answer.
            return KeyLookup.Unreadable(0);
        }
    }

    /// <summary>
    /// The raw Win32 read: <c>(ok, win32Error, blob)</c>. Thin and side-effecty
    /// (<see cref="CredRead"/>); the interpretation above is the tested part.
    /// </summary>
    internal static (bool Ok, int Win32Error, byte[] Blob, bool ThrewUnexpectedly) ReadRaw(string target)
    {
        if (DirectoryOverride is { } directory) return ReadOverride(directory, target);
        IntPtr credPtr = IntPtr.Zero;
        try
        {
            // Reads the generic type only, matching the type WithCredential writes.
            if (!CredRead(target, CRED_TYPE_GENERIC, 0, out credPtr))
            {
                // Snapshot Win32 error synchronously — any intervening native call
                // could clobber it.
                return (false, Marshal.GetLastWin32Error(), null, false);
            }

            var cred = Marshal.PtrToStructure<CREDENTIAL>(credPtr);
            byte[] blob = null;
            // A null blob pointer or zero size leaves blob null, which Interpret then reports as
            // Unreadable.
            if (cred.CredentialBlob != IntPtr.Zero && cred.CredentialBlobSize > 0)
            {
                blob = new byte[cred.CredentialBlobSize];
                // CredentialBlobSize is a uint; the int cast matches Marshal.Copy's length
                // parameter.
                Marshal.Copy(cred.CredentialBlob, blob, 0, (int)cred.CredentialBlobSize);
            }
            return (true, 0, blob, false);
        }
        catch
        {
            // Marshal/P-Invoke failure is not an authoritative "nothing stored" — a
            // corrupted or partially-loaded Credential Manager may raise here.
            return (false, 0, null, true);
        }
        finally
        {
            // The native buffer is freed even when marshalling throws, and is skipped when
            // CredRead failed and left credPtr zero.
            if (credPtr != IntPtr.Zero) CredFree(credPtr);
        }
    }

    /// <summary>
    /// Deletes the stored license key. Idempotent — if nothing is stored
    /// (<c>ERROR_NOT_FOUND</c>) the call still returns <c>true</c> since the
    /// postcondition is satisfied.
    /// </summary>
    internal static bool DeleteRaw(string target)
    {
        if (DirectoryOverride is { } directory) return DeleteOverride(directory, target);
        try
        {
            if (CredDelete(target, CRED_TYPE_GENERIC, 0)) return true;
            // Read immediately after the failed call so no other native call can overwrite the
            // last error.
            return Marshal.GetLastWin32Error() == ERROR_NOT_FOUND;
        }
        catch
        {
            // A thrown exception gives no proof the entry is gone, so it reports failure rather
            // than success.
            return false;
        }
    }

    /// <summary>
    /// Reads the stored license key, or null if none is stored.
    /// A read failure also reports null — UI callers
    /// should prefer <see cref="Read"/> so the two cases can be told apart.
    /// </summary>
    public static string Load()
    {
        var result = Read();
        // Collapses Absent and Unreadable into null, losing the distinction KeyLookupState exists
        // to keep.
        return result.State == KeyLookupState.Found ? result.Key : null;
    }

    /// <summary>
    /// Deletes the stored license key. Idempotent — if nothing is stored, this is a no-op.
    /// </summary>
    public static bool Delete() => DeleteRaw(LicenseInterop.LicenseCredentialTarget);

    /// <summary>True if a license key is currently stored.</summary>
    public static bool HasKey => Load() is not null;

    /// <summary>
    /// Field order and types must match the native CREDENTIALW layout, because CredRead's result is
    /// marshalled directly into this struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct CREDENTIAL
    {
        public uint Flags;
        public uint Type;
        public IntPtr TargetName;
        public IntPtr Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public IntPtr CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public IntPtr TargetAlias;
        public IntPtr UserName;
    }
}
