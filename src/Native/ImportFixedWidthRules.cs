/*
 * Edits fixed-width column breaks in the native bridge. Each wrapper serializes the breaks to a
 * JSON int array and passes it with the edit's arguments. It then reads back a JSON array as a
 * fresh list, so the caller's list is never changed. Strings the bridge returns live in native
 * memory: Take copies each into a managed string and then frees it. A null pointer turns into an
 * empty list, or into an empty string for Format.
 */
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// Fixed-width column-break arithmetic, delegated to the native bridge.
/// </summary>
public static class ImportFixedWidthRules
{
    private const string Dll = "StratumBridge";

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_normalized(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_fixed_width_maximum_break(int lineWidth);

    /// <summary>
    /// Returns a status and writes its answer to value through the out parameter.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_fixed_width_hit_test(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson,
        double position, double tolerance, out int value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_adding(
        int position,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson,
        int lineWidth);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_removing(
        int target,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_moving(
        int target, int position,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson,
        int lineWidth);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_fixed_width_clamped_position(
        int target, int position,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson,
        int lineWidth, out int value);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_nudging(
        int target, int delta,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson,
        int lineWidth);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_typed_breaks(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        int lineWidth);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_fixed_width_breaks_text(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string breaksJson);

    /// <summary>
    /// Frees a string the bridge returned; Take calls it once per non-null pointer, after copying.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(nint ptr);

    public static List<int> Normalized(IEnumerable<int> breaks) =>
        List(stratum_fixed_width_normalized(Json(breaks)));

    /// <summary>
    /// Returns the bridge's answer for this line width unchanged.
    /// </summary>
    public static int MaximumBreak(int lineWidth) =>
        stratum_fixed_width_maximum_break(lineWidth);

    /// <summary>
    /// Hit-tests against an empty break list, "[]", with a tolerance of 0.5, so the answer depends
    /// only on the position, and returns the out value.
    /// </summary>
    public static int PositionFor(double position)
    {
        stratum_fixed_width_hit_test("[]", position, 0.5, out var value);
        return value;
    }

    public static List<int> Adding(int position, IEnumerable<int> breaks, int lineWidth) =>
        List(stratum_fixed_width_adding(position, Json(breaks), lineWidth));

    /// <summary>
    /// Takes no line width, unlike the edits that can place or move a break.
    /// </summary>
    public static List<int> Removing(int target, IEnumerable<int> breaks) =>
        List(stratum_fixed_width_removing(target, Json(breaks)));

    public static List<int> Moving(int target, int position, IEnumerable<int> breaks, int lineWidth) =>
        List(stratum_fixed_width_moving(target, position, Json(breaks), lineWidth));

    public static List<int> Nudging(int target, int delta, IEnumerable<int> breaks, int lineWidth) =>
        List(stratum_fixed_width_nudging(target, delta, Json(breaks), lineWidth));

    /// <summary>Parses typed break text.</summary>
    public static List<int> Parse(string? text, int lineWidth) =>
        List(stratum_fixed_width_typed_breaks(text ?? "", lineWidth));

    /// <summary>The breaks as text, for the layout field.</summary>
    public static string Format(IEnumerable<int> breaks) =>
        Take(stratum_fixed_width_breaks_text(Json(breaks))) ?? "";

    // ===== helpers =====

    private static string Json(IEnumerable<int>? breaks) =>
        JsonSerializer.Serialize(breaks ?? Enumerable.Empty<int>());

    /// <summary>
    /// For example, a pointer to "[10,25]" yields a list of 10 and 25. A null pointer reads as
    /// "[]", and the text "null" deserializes to null, so both end as an empty list.
    /// </summary>
    private static List<int> List(nint ptr) =>
        JsonSerializer.Deserialize<List<int>>(Take(ptr) ?? "[]") ?? new List<int>();

    /// <summary>
    /// Copies the native UTF-8 string before freeing it; the finally block frees the pointer even
    /// when the copy throws.
    /// </summary>
    private static string? Take(nint ptr)
    {
        if (ptr == nint.Zero) return null;
        try { return Marshal.PtrToStringUTF8(ptr); }
        finally { stratum_string_free(ptr); }
    }
}
