using System.Runtime.InteropServices;

namespace StratumWin.Native;

internal static partial class StratumNative
{
    [DllImport("StratumBridge", EntryPoint = "stratum_localization_text", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint LocalizationTextPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string english);

    /// <summary>The active language's text for an English text, or null when the catalogue has none.</summary>
    public static string? LocalizationText(string english)
        => TakeString(LocalizationTextPtr(english));
}
