using System.Runtime.InteropServices;

namespace StratumWin.Native;

/// <summary>
/// The ask's reading — the crate's plain cut from the analysis, headline first then the
/// rest (<c>stratum_ask_reading</c>).
/// <para>
/// <see cref="More"/> is the rest of the same reading, not a second opinion.
/// </para>
/// </summary>
public sealed class AskReading
{
    /// <summary>
    /// This must stay the same name as in AskQuestions so that both resolve the same library and
    /// the same string allocator.
    /// </summary>
    private const string Dll = "StratumBridge";

    public IReadOnlyList<string> Headline { get; }

    public IReadOnlyList<string> More { get; }

    public AskReading(IReadOnlyList<string> headline, IReadOnlyList<string> more)
    {
        Headline = headline;
        More = more;
    }

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_reading(IntPtr handle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisID);

    /// <summary>
    /// Strings from stratum_ask_reading must be freed by this library's own free function, not by
    /// the .NET allocator.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(IntPtr p);

    /// <summary>
    /// The reading for the given analysis, or null when the crate has nothing to say.
    /// </summary>
    public static AskReading? Of(IntPtr handle, string analysisID)
    {
        // The handle is passed through as is. Its lifetime is owned by the caller and must outlive
        // this call.
        IntPtr p = stratum_ask_reading(handle, analysisID);
        if (p == IntPtr.Zero) { return null; }
        // The JSON is copied before the free in the finally block. A parse failure comes back as
        // null and does not throw, so the free always runs.
        try { return Parse(Marshal.PtrToStringUTF8(p)); }
        finally { stratum_string_free(p); }
    }

    /// <summary>
    /// The outcome of asking for a reading: nothing to explain when locked or when
    /// nothing can be explained, no lines when the read produced none, otherwise the
    /// reading itself.
    /// </summary>
    public static (Outcome, AskReading?) Resolve(bool locked, Func<bool> canExplain, Func<AskReading?> read)
    {
        // locked is checked first, so canExplain is never called while locked. Neither is read.
        if (locked || !canExplain()) { return (Outcome.NothingToExplain, null); }
        AskReading? reading = read();
        // A null reading is reported as NoLines rather than NothingToExplain. This includes a
        // failed parse or a null pointer returned from read.
        if (reading is null) { return (Outcome.NoLines, null); }
        return (Outcome.Read, reading);
    }

    /// <summary>
    /// Whether the rest of the reading shows: only for a read outcome whose reading has
    /// more lines.
    /// </summary>
    public static bool ShowsMore(Outcome outcome, AskReading? reading) =>
        outcome == Outcome.Read && (reading?.More?.Count ?? 0) > 0;

    /// <summary>
    /// Whether the footer follows this outcome — only after a read.
    /// </summary>
    public static bool ShowsFooter(Outcome outcome) => outcome == Outcome.Read;

    /// <summary>
    /// Decode the crate's reading JSON. Field names match the crate's serialisation,
    /// matched case-insensitively on the way in.
    /// </summary>
    private static AskReading? Parse(string? json)
    {
        if (string.IsNullOrEmpty(json)) { return null; }
        try
        {
            // The case-insensitive match lets the crate's field names, such as lower-case ones,
            // bind to Headline and More through the constructor.
            return System.Text.Json.JsonSerializer.Deserialize<AskReading>(
                json, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>What asking for a reading came to.</summary>
    public enum Outcome
    {
        /// <summary>
        /// These explicit values fix each outcome's number, so reordering the members does not
        /// change them.
        /// </summary>
        Read = 0,
        NothingToExplain = 1,
        NoLines = 2,
    }
}
