using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// The native calls the What now? ask makes into the StratumBridge library. Every call
/// is the library's own function, returning its decision as plain data for the place
/// that draws it.
/// </summary>
public static class AskQuestions
{
    /// <summary>
    /// This name must match the native library the loader resolves. AskReading declares the same
    /// name separately, so both must change together.
    /// </summary>
    private const string Dll = "StratumBridge";

    /// <summary>Where the ask's offers go to be handled — the crate's own constants.</summary>
    public const string PlaceGuideMe = "guideMe";
    /// <summary>
    /// These values are the crate's own place names. If they are renamed here, they no longer match
    /// on the native side.
    /// </summary>
    public const string PlaceImportGuide = "importGuide";
    public const string PlaceDock = "dock";

    /// <summary>
    /// What has been asked about consent before, in the crate's own words: "none",
    /// "log", or "log+values".
    /// </summary>
    public const string ConsentNotAsked = "none";
    /// <summary>
    /// This string is compared by the crate, so its spelling has to stay identical to the crate's.
    /// </summary>
    public const string ConsentCoversLog = "log";
    /// <summary>
    /// This value includes "log", so consent covering values also covers the log.
    /// </summary>
    public const string ConsentCoversValues = "log+values";

    // ── The feedback disclosure — the crate states it, every surface reads it. ──────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_feedback_disclosure();

    /// <summary>
    /// The feedback disclosure, exactly as the crate states it; "" when the call could
    /// not run.
    /// </summary>
    public static string FeedbackDisclosure()
    {
        // Some other calls here route through Take; this one fetches and frees inline. Its pointer
        // is freed exactly once, in the finally block, even if the string read throws.
        IntPtr p = stratum_ask_feedback_disclosure();
        if (p == IntPtr.Zero) { return ""; }
        try { return Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { stratum_string_free(p); }
    }

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(IntPtr p);

    /// <summary>Reads and frees a string the crate returned; null for a null pointer.</summary>
    private static string? Take(IntPtr ptr)
    {
        // A null pointer is never passed to stratum_string_free, so a call that failed to run
        // costs nothing to clean up.
        if (ptr == IntPtr.Zero) { return null; }
        // The string is copied into managed memory before the finally block frees the native
        // buffer, so the returned string outlives the pointer.
        try { return Marshal.PtrToStringUTF8(ptr); }
        finally { stratum_string_free(ptr); }
    }

    // ── The text body — the ask's own wire call, made through the crate. ──────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_local_body([MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

    /// <summary>
    /// ask_local with the crate's request body as given. Null when the call itself
    /// failed to run; otherwise the reply JSON.
    /// </summary>
    public static string? LocalBody(string requestJson) => Take(stratum_ask_local_body(requestJson ?? ""));

    // ── The local runtime's warm body. ───────────────────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_warm_body();

    /// <summary>The tiny request that warms the model ahead of a real ask —
    /// null when the call could not run (the caller simply does not warm then).</summary>
    public static string? WarmBody() => Take(stratum_ask_warm_body());

    /// <summary>
    /// Whether warming is due, by the crate's rule. An absent reading crosses the seam
    /// as -1, so the crate decides what an absent reading means.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_warm_due(double seconds_since_router);

    /// <summary>
    /// Null crosses the seam as -1. Any real reading is passed through as given, so the meaning of
    /// a negative value is the crate's to decide.
    /// </summary>
    public static bool WarmDue(double? secondsSinceRouter) =>
        stratum_ask_warm_due(secondsSinceRouter ?? -1) != 0;

    /// <summary>
    /// Whether a shown ask_local reply was cut by its own cap — the crate's rule.
    /// False for no reply at all.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_local_reply_was_cut(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? replyJson);

    /// <inheritdoc cref="stratum_ask_local_reply_was_cut"/>
    public static bool LocalReplyWasCut(string? replyJson) =>
        replyJson is not null && stratum_ask_local_reply_was_cut(replyJson) != 0;

    // ── Machine fit ──────────────────────────────────────────────────────────────────
    // What this machine reported, which decisions it prints, and whether its version is
    // newer than the one already reported — made once in the crate.

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_machine_fit_detail(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factsJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string appVersion,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? lastReportedVersion);

    /// <summary>
    /// The machine's fit decisions and its send-again verdict, made by the crate.
    /// Returns the crate's JSON unread, or null if the native call could not run.
    /// </summary>
    public static string? MachineFitDetail(
        string factsJson, string appVersion, string? lastReportedVersion) =>
        Take(stratum_machine_fit_detail(factsJson, appVersion, lastReportedVersion ?? ""));

    // ── The model's own fit ──────────────────────────────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_local_fit(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string factsJson);

    /// <summary>
    /// This model's fit on this machine — the crate's own JSON. Null when the call
    /// could not run.
    /// </summary>
    public static string? LocalFit(string factsJson) => Take(stratum_ask_local_fit(factsJson));

    // ── Temporary installs ───────────────────────────────────────────────────────────
    // The crate's own enumeration, install body and removal body for what the guide
    // has pulled.

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_pull_count();

    /// <summary>
    /// The index is meant to fall in the range 0 to PullCount() - 1. Out-of-range handling is up to
    /// the native side.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_pull_body(int index);

    /// <summary>
    /// This uses the same index space as stratum_ask_pull_body, so an index means the same pull in
    /// both.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_remove_body(int index);

    /// <summary>
    /// step and steps are passed through unchecked.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_pull_read(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string line, int step, int steps);

    /// <summary>How many guide commands this computer has pulled temporarily.</summary>
    public static int PullCount() => stratum_ask_pull_count();

    /// <summary>This pull's install body, or null when the call could not run.</summary>
    public static string? PullBody(int index) => Take(stratum_ask_pull_body(index));

    /// <summary>This pull's removal body, or null when the call could not run.</summary>
    public static string? RemoveBody(int index) => Take(stratum_ask_remove_body(index));

    /// <summary>
    /// This pull record as the step line to show, or null for no line at all.
    /// </summary>
    public static string? PullRead(string? line, int step, int steps) =>
        line is not null ? Take(stratum_ask_pull_read(line, step, steps)) : null;

    // ── The hand-off for a choice the machine cannot make here ──────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_handoff_next(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token);

    /// <summary>Which offer to show for a choice's hand-off token; "ask" when the call could not run.</summary>
    public static string HandOffNext(string token) =>
        Take(stratum_ask_handoff_next(token ?? "")) ?? "ask";

    /// <summary>
    /// offered crosses as an int, either 1 or 0.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_help_showing(
        int offered, int pages);

    /// <summary>How many method rows to show, by the crate's rule. When the call could
    /// not run: "nothing" if the offer produced methods, otherwise "noMatch".</summary>
    public static string HelpShowing(bool offered, int pages)
    {
        // The bool crosses as 1 or 0 because the native side takes an int, not a marshalled bool.
        string? word = Take(stratum_ask_help_showing(offered ? 1 : 0, pages));
        // The fallback follows the offer. For example, offered=true with a failed call gives
        // "nothing", and offered=false gives "noMatch".
        return word ?? (offered ? "nothing" : "noMatch");
    }

    /// <summary>The crate's sentence for a hand-off route token; "" when the call could not run.</summary>
    public static string HandOffRouteToken(string token) =>
        Take(stratum_ask_handoff_route_token(token ?? "")) ?? "";

    /// <summary>The local model's availability for these tags; "unreachable" when the call could not run.</summary>
    public static string LocalAvailability(string tagsJson) =>
        Take(stratum_ask_local_availability(tagsJson)) ?? "unreachable";

    /// <summary>The ask's own words, by key; "" when the call could not run.</summary>
    public static string Text(string which) => Take(stratum_ask_text(which)) ?? "";

    /// <summary>The hand-off's own words, by key; "" when the call could not run.</summary>
    public static string HandOffText(string which) =>
        Take(stratum_ask_handoff_text(which ?? "")) ?? "";

    /// <summary>
    /// The reply is freed through stratum_string_free like every other returned string.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_stack_named(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string replyJson);

    /// <summary>The crate's named stack for this plan and reply; null for no reply.</summary>
    public static string? StackNamed(string planJson, string replyJson) =>
        replyJson is not null ? Take(stratum_ask_stack_named(planJson, replyJson)) : null;

    /// <summary>This route's runtime URL from the crate; null when the call could not run.</summary>
    public static string? RuntimeUrl(string which, int port) =>
        Take(stratum_ask_runtime_url(which ?? "", port));

    /// <summary>Whether the crate accepts these version facts as this build's.</summary>
    public static int RuntimeIsOurs(string versionJson) =>
        stratum_ask_runtime_is_ours(versionJson);

    /// <summary>
    /// What a route's hand-off line says — the crate's own rule; null when the call
    /// could not run.
    /// </summary>
    public static string? RouteDetail(string json) => Take(stratum_ask_route_detail(json));

    /// <summary>
    /// Where consent is owed — the crate's own rule, given what has been asked.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_consent_owed(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string asked);

    /// <summary>
    /// What is owed about consent, given what has been asked — "none", "log", or
    /// "log+values"; null if the call could not run.
    /// </summary>
    public static string? ConsentOwed(string asked) =>
        Take(stratum_ask_consent_owed(asked ?? ConsentNotAsked));

    /// <summary>
    /// What the record becomes once what was asked has been shown — the crate's own
    /// answer. When the call could not run, the caller keeps what it asked.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_consent_record(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string asked,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string shown);

    /// <inheritdoc cref="stratum_ask_consent_record"/>
    public static string ConsentRecording(string asked, string shown)
    {
        // A null asked is sent as "none", but shown goes to the native call as given.
        IntPtr p = stratum_ask_consent_record(asked ?? ConsentNotAsked, shown);
        // When the native call fails, the caller's own record is kept, with null read as "none".
        // The record is never moved forward without the crate's answer.
        if (p == IntPtr.Zero) { return asked ?? ConsentNotAsked; }
        // Once the crate has answered, a null read falls back to "none" rather than to asked. This
        // differs from the failed-call path just above.
        try { return Marshal.PtrToStringUTF8(p) ?? ConsentNotAsked; }
        finally { stratum_string_free(p); }
    }

    /// <summary>
    /// The crate's one answer for what the ask asks first, prepared from the typed
    /// request, its place, its language and how many help results to show.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_prepare(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string typed,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string place,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string language,
        int helpResults);

    /// <summary>
    /// What the ask needs, bundled as the crate prepares it. Property names match the
    /// crate's JSON, matched case-insensitively on the way in.
    /// </summary>
    public sealed class Prepared
    {
        /// <summary>
        /// These default to "" so that a reply missing either field still deserialises with
        /// non-null strings.
        /// </summary>
        public string Query { get; set; } = "";
        public string Detail { get; set; } = "";
    }

    /// <summary>
    /// Prepare the ask's request from its typed request text and place. Null for blank
    /// text, or if the native call could not run or its reply could not be read.
    /// </summary>
    public static Prepared? Prepare(
        string typed, string place, string language, int helpResults)
    {
        // Blank or whitespace-only text returns before any native call, so nothing is allocated
        // and nothing needs freeing.
        if (string.IsNullOrWhiteSpace(typed)) return null;
        // A null language defaults to "en". A null place is passed through unchanged.
        IntPtr p = stratum_ask_prepare(typed, place, language ?? "en", helpResults);
        if (p == IntPtr.Zero) return null;
        try
        {
            var json = Marshal.PtrToStringUTF8(p);
            // An empty reply is treated the same as an unreadable one. Either way the result is
            // null.
            if (string.IsNullOrEmpty(json)) return null;
            // Any JsonException is turned into null. The finally block still frees the pointer,
            // because it runs after the catch.
            return JsonSerializer.Deserialize<Prepared>(
                json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        catch (JsonException) { return null; }
        finally { stratum_string_free(p); }
    }

    /// <summary>
    /// The local runtime's facts: its version, folders, executable, log file, host,
    /// ports, arguments and timings.
    /// </summary>
    public sealed record RuntimeFacts(
        string Version,
        string Folder,
        string Executable,
        string DataFolder,
        string ModelsFolder,
        string LogFile,
        string Host,
        int[] Ports,
        string[] Arguments,
        double StartTimeoutSeconds,
        double PollIntervalSeconds,
        double StopGraceSeconds);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_handoff_text(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string which);

    /// <summary>
    /// The runtime calls return UTF-8 strings that the caller must free with stratum_string_free.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_runtime();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_runtime_environment(
        int port,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string home,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string models);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_runtime_url(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string which,
        int port);

    /// <summary>
    /// This returns an int verdict, not a string, so there is nothing to free.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_runtime_is_ours(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string versionJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_route_detail(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string json);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_local_availability(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string tagsJson);

    // ── The local-works gate body and its reply read ─────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_gate_body(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

    /// <summary>
    /// ask_local's gate body with the crate's response-token cap; null when the call
    /// could not run.
    /// </summary>
    public static string? GateBody(string requestJson) => Take(stratum_ask_gate_body(requestJson ?? ""));

    /// <summary>
    /// This returns an int flag, so there is nothing to free.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_gate_asks(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string replyJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_ask_local_reads(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string asker);

    /// <summary>Whether the crate lets this asker read locally.</summary>
    public static bool LocalReads(string asker) => stratum_ask_local_reads(asker ?? "") != 0;

    // ── The ask's words and route tokens ─────────────────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_text(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string which);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr stratum_ask_handoff_route_token(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token);
}
