/*
 * Wraps the native StratumBridge answerer functions for the C# side. Each public method marshals
 * its arguments as UTF-8 strings and 1/0 integers, calls one exported function, and turns the
 * returned native string into a C# string or a JSON-deserialized record. Returned strings go
 * through Take, which copies and then frees them, or through Read, which also parses JSON and
 * yields null when the text is absent or malformed. Most public methods then substitute a fixed
 * fallback value. The seam methods share a flow: SeamQuestion or SeamReading return an outgoing
 * text with a restore value, RestorePlan and RestoreReading take a token, and Forget passes a
 * token back to the bridge.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// The answering seam. Which answerer the person has chosen, whether the answer will leave the
/// machine, and whether names travel. Nothing here names a model.
/// </summary>
public static class AskAnswererNative
{
    /// <summary>
    /// Library name only; the runtime resolves it with its usual probing, adding the platform
    /// extension, when one of the imports here is first called.
    /// </summary>
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Answerer tokens as the bridge spells them; they cross as plain strings, and the fallback in
    /// Default lists all three in this order.
    /// </summary>
    public const string Stratum = "stratum";
    public const string OwnKey = "own_key";
    public const string Ollama = "ollama";

    // ----- Allowance ---------------------------------------------------------------------

    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_warning_at", CallingConvention = CallingConvention.Cdecl)]
    private static extern int WarningAtRaw();

    /// <summary>
    /// Every import here that returns nint hands back a bridge-allocated UTF-8 string, or zero for
    /// none. The public wrappers pass it to Take or Read so that each non-zero pointer is freed
    /// exactly once.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_level", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint AllowanceLevelPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string allowanceJson);

    /// <summary>
    /// resetsOn may be null; AllowancePeriodKey turns an empty date into null first, so the bridge
    /// never receives an empty date string.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_period_key", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint PeriodKeyPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? resetsOn,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string session);

    /// <summary>
    /// Returns an int flag; the wrapper treats any nonzero value as true.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_says_line", CallingConvention = CallingConvention.Cdecl)]
    private static extern int SaysLineRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string level,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string periodKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? lastSaidFor);

    /// <summary>
    /// trial crosses as 1 or 0, as every bool in this file does, because the native side takes C
    /// ints.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_warning_line", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint WarningLinePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string remaining,
        int trial,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? ownKeyProvider);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_defaults", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint DefaultsPtr();

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_read", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ReadPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? stored);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_provider", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ProviderPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string storedProviderId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string customEndpoint,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string customModel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ollamaModel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? pipelineJson);

    [DllImport(Dll, EntryPoint = "stratum_ask_own_key_provider_id", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OwnKeyProviderIdPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? stored);

    [DllImport(Dll, EntryPoint = "stratum_ask_own_key_picker", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OwnKeyPickerPtr();

    [DllImport(Dll, EntryPoint = "stratum_ask_provider_readiness", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ReadinessPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson, int hasKey);

    /// <summary>
    /// Ten positional arguments. With Cdecl nothing checks names or types at the boundary, so their
    /// order and types must match the exported function exactly; a reorder here would silently put
    /// values into the wrong slots.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_decide", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint DecidePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string state,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string entitlement,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string readiness,
        int cloudAllowed, int consentAsked,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string includedToken, int remaining,
        int ownKeyWhenUsedUp,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ownKeyReadiness);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_resends_on_own_key", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ResendsRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string refusal,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer,
        int ownKeyWhenUsedUp,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ownKeyReadiness,
        int alreadyResent);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_own_key_used_up_caption", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OwnKeyUsedUpCaptionPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string provider, int measured, int namesHidden);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_copy", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint CopyPtr();

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_allowance_line", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint AllowanceLinePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string remaining,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string limit,
        int trial);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_own_key_line", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint OwnKeyLinePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string provider, int keySaved);

    [DllImport(Dll, EntryPoint = "stratum_ask_answerer_field_caption", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint FieldCaptionPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string provider,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string remaining,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string limit,
        int trial, int namesHidden);

    [DllImport(Dll, EntryPoint = "stratum_ask_gate_offers_preferences", CallingConvention = CallingConvention.Cdecl)]
    private static extern int OffersPreferencesRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token);

    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_resets", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint AllowanceResetsPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string resetsOn,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string locale);

    // ----- The model wire ---------------------------------------------------------------------

    [DllImport(Dll, EntryPoint = "stratum_ask_provider_refusal", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ProviderRefusalPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string refusal);

    [DllImport(Dll, EntryPoint = "stratum_ask_provider_post", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ProviderPostPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key, int thinks);

    [DllImport(Dll, EntryPoint = "stratum_ask_provider_thinks", CallingConvention = CallingConvention.Cdecl)]
    private static extern int ProviderThinksRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string showReply);

    /// <summary>
    /// Reading a cloud model's reply: the mirror of <see cref="ProviderPostPtr"/> on the way out.
    /// A failure is that answer's own refusal.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_provider_outcome", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ProviderOutcomePtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        int status,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? body);

    /// <summary>
    /// followupToken is nullable; ServerBody maps an empty token to null before calling this.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_server_body", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ServerBodyPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? requestJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string licenseKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fingerprint,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string appVersion,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? followupToken);

    [DllImport(Dll, EntryPoint = "stratum_ask_server_reply", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint ServerReplyPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? replyText);

    [DllImport(Dll, EntryPoint = "stratum_ask_allowance_merged", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint MergedPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string incoming,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string known);

    // The seam.

    [DllImport(Dll, EntryPoint = "stratum_ask_name_mask", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint NameMaskPtr(nint handle);

    /// <summary>
    /// handle is an opaque native value passed through unchanged; NameMaskPtr takes the same kind
    /// of handle.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_seam_question", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint SeamQuestionPtr(
        nint handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string? requestJson, int hidesNames);

    [DllImport(Dll, EntryPoint = "stratum_ask_seam_restore_plan", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint RestorePlanPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? planJson);

    [DllImport(Dll, EntryPoint = "stratum_ask_seam_reading", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint SeamReadingPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? requestJson, int hidesNames,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? maskJson);

    [DllImport(Dll, EntryPoint = "stratum_ask_seam_restore_reading", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint RestoreReadingPtr(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    /// <summary>
    /// The only seam call with no return value, so there is nothing to free afterwards.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_ask_seam_forget", CallingConvention = CallingConvention.Cdecl)]
    private static extern void ForgetRaw(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token);

    /// <summary>
    /// Releases a string the bridge allocated. Only Take calls it, once per non-zero pointer, so
    /// managed code never keeps a raw pointer past that call.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void StringFree(nint p);

    /// <summary>
    /// Copies a bridge string into a managed string and releases the native copy. A zero pointer
    /// means nothing was returned and yields null with no free call. The finally block frees the
    /// pointer even if the copy throws.
    /// </summary>
    private static string? Take(nint ptr)
    {
        if (ptr == nint.Zero) return null;
        try { return Marshal.PtrToStringUTF8(ptr); }
        finally { StringFree(ptr); }
    }

    /// <summary>
    /// Case-insensitive matching lets properties without JsonPropertyName, such as Answerers,
    /// Headers and RemainingToday, still bind to keys like answerers or remainingToday. These
    /// options apply only to reads; allowances are serialized with default options.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Null, empty text and malformed JSON all collapse to null, so callers need only one fallback
    /// path. The native pointer has already been freed inside Take before parsing begins.
    /// </summary>
    private static T? Read<T>(nint ptr) where T : class
    {
        var text = Take(ptr);
        if (string.IsNullOrEmpty(text)) return null;
        try { return JsonSerializer.Deserialize<T>(text, Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Optional arguments go through this so the bridge receives a null pointer rather than an
    /// empty string; for example, an empty lastSaidFor arrives as null.
    /// </summary>
    private static string? NullIfEmpty(string? text) =>
        string.IsNullOrEmpty(text) ? null : text;

    // ----- Allowance ---------------------------------------------------------------------

    public static int AllowanceWarningAt => WarningAtRaw();

    /// <summary>The level an allowance has reached; "none" when nothing is reported.</summary>
    public static string AllowanceLevel(CloudReadingNative.Allowance allowance) =>
        Take(AllowanceLevelPtr(JsonSerializer.Serialize(allowance))) ?? "none";

    /// <summary>Keyed by reset date alone when the service sent one: a new day's warning is spoken once, not once per session.</summary>
    public static string AllowancePeriodKey(string? resetsOn, string session) =>
        Take(PeriodKeyPtr(NullIfEmpty(resetsOn), session)) ?? $"session:{session}";

    /// <summary>Whether this level, in this period, has not been said at all. Else a steady warning repeats on every send.</summary>
    public static bool AllowanceSaysLine(string level, string periodKey, string? lastSaidFor) =>
        SaysLineRaw(level, periodKey, NullIfEmpty(lastSaidFor)) != 0;

    /// <summary>The line that says the level.</summary>
    public static string AllowanceWarningLine(string remaining, bool trial, string? ownKeyProvider) =>
        Take(WarningLinePtr(remaining, trial ? 1 : 0, ownKeyProvider)) ?? "";

    // ----- The answering-seam contract ---------------------------------------------------

    /// <summary>What every caller derives from the shared pair.</summary>
    public sealed record Defaults(
        [property: JsonPropertyName("answerer")] string Answerer,
        [property: JsonPropertyName("hidesNames")] bool HidesNames,
        [property: JsonPropertyName("cloudConsentAsked")] bool CloudConsentAsked,
        [property: JsonPropertyName("usesOwnKeyWhenUsedUp")] bool UsesOwnKeyWhenUsedUp,
        [property: JsonPropertyName("localShips")] bool LocalShips,
        [property: JsonPropertyName("seamApplied")] bool SeamApplied,
        List<string> Answerers);

    /// <summary>
    /// Cache for Default. It is filled on the first read, from the bridge or from the fallback, and
    /// is never cleared, so the bridge defaults are read at most once for each successful fill.
    /// </summary>
    private static Defaults? _defaults;

    /// <summary>The shared pair. Deserialized once.</summary>
    public static Defaults Default =>
        _defaults ??= Read<Defaults>(DefaultsPtr())
                      ?? new Defaults(Stratum, false, false, false, false, true,
                                      [Stratum, OwnKey, Ollama]);

    /// <summary>
    /// Reads through Default, so the first access may cross into the bridge.
    /// </summary>
    public static bool LocalShips => Default.LocalShips;

    /// <summary>The answerer a stored value means, naming what it resolves to.</summary>
    public sealed record Answerer(
        [property: JsonPropertyName("answerer")] string Token,
        [property: JsonPropertyName("leavesComputer")] bool LeavesComputer,
        [property: JsonPropertyName("readingSource")] string ReadingSource);

    /// <summary>One answer's decision.</summary>
    public sealed record Decision(
        [property: JsonPropertyName("decision")] string Kind,
        [property: JsonPropertyName("via")] string? Via,
        [property: JsonPropertyName("reason")] string Reason,
        [property: JsonPropertyName("sends")] bool Sends,
        [property: JsonPropertyName("progress")] string? Progress)
    {
        /// <summary>
        /// The values the bridge puts in Decision.Kind; Decide's own fallback uses Unavailable.
        /// </summary>
        public const string Send = "send";
        public const string AskConsent = "askConsent";
        public const string Unavailable = "unavailable";

        public const string ViaLocal = "local";
    }

    /// <summary>One bounded caption, short and full.</summary>
    public sealed record Caption(
        [property: JsonPropertyName("short")] string Short,
        [property: JsonPropertyName("full")] string Full);

    /// <summary>
    /// A null stored value crosses as an empty string. If nothing parses, the result is Stratum
    /// with LeavesComputer true and ReadingSource included.
    /// </summary>
    public static Answerer Read(string? stored) =>
        Read<Answerer>(ReadPtr(stored ?? "")) ?? new Answerer(Stratum, true, "included");

    /// <summary>
    /// The cloud provider a stored answerer points at: a built-in for the answerer that is one, the
    /// person's own entry for your API key, or Custom.
    /// </summary>
    public static CloudReadingNative.Provider ProviderFor(string answerer,
        string storedProviderId, string customEndpoint, string customModel, string ollamaModel,
        string? pipelineJson)
    {
        // An empty pipelineJson crosses as null. The returned text goes straight to
        // ProviderFromWire to parse; unlike most wrappers here, this method supplies no fallback
        // value of its own.
        var json = Take(ProviderPtr(answerer, storedProviderId, customEndpoint, customModel,
            ollamaModel, NullIfEmpty(pipelineJson)))!;
        return CloudReadingNative.ProviderFromWire(json);
    }

    /// <summary>The provider a stored <c>own_key</c> stands for.</summary>
    public static string OwnKeyProviderId(string? stored) =>
        Take(OwnKeyProviderIdPtr(stored ?? "")) ?? stored ?? "";

    /// <summary>The cloud models offered when the person brings their own key.</summary>
    public static IReadOnlyList<CloudReadingNative.PickerChoice> OwnKeyPicker() =>
        Read<List<CloudReadingNative.PickerChoice>>(OwnKeyPickerPtr()) ?? new();

    /// <summary>
    /// Whether a provider is a real answer. Unset (the default) and No key block the answerer.
    /// </summary>
    public static string Readiness(string providerJson, bool hasKey) =>
        Take(ReadinessPtr(providerJson, hasKey ? 1 : 0)) ?? "unset";

    /// <summary>The decision for one answer.</summary>
    public static Decision Decide(string answerer, string? state, AskEntitlementNative.Availability entitlement,
        string readiness, bool cloudAllowed, bool consentAsked,
        CloudReadingNative.Allowance allowance, bool ownKeyWhenUsedUp, string ownKeyReadiness)
    {
        // A null state is sent as other, a missing Remaining as 0, and the bools as 1 or 0. If the
        // bridge returns nothing or unreadable JSON, the answer is Unavailable with reason
        // not_entitled and Sends false, so that path never produces a send.
        return Read<Decision>(DecidePtr(answerer, state ?? "other", EntitlementToken(entitlement),
            readiness, cloudAllowed ? 1 : 0, consentAsked ? 1 : 0,
            allowance.Included, allowance.Remaining ?? 0,
            ownKeyWhenUsedUp ? 1 : 0, ownKeyReadiness))
            ?? new Decision(Decision.Unavailable, null, "not_entitled", false, null);
    }

    /// <summary>Whether the service's refusal on the included reading leaves you the give-up step.</summary>
    public static bool ResendsOnOwnKey(string refusal, string answerer,
        bool ownKeyWhenUsedUp, string ownKeyReadiness, bool alreadyResent) =>
        ResendsRaw(refusal, answerer, ownKeyWhenUsedUp ? 1 : 0, ownKeyReadiness,
            alreadyResent ? 1 : 0) != 0;

    /// <summary>
    /// Maps the entitlement enum to the bridge token. Any value not listed, including members added
    /// later, becomes unlicensed.
    /// </summary>
    public static string EntitlementToken(AskEntitlementNative.Availability availability) => availability switch
    {
        AskEntitlementNative.Availability.Available => "available",
        AskEntitlementNative.Availability.Explore => "explore",
        AskEntitlementNative.Availability.Lapsed => "lapsed",
        _ => "unlicensed",
    };

    /// <summary>One sentence of copy by name; empty when it is not known.</summary>
    public static string Copy(string name)
    {
        // The whole copy table is fetched and parsed on every call, unlike Default, which is
        // cached after its first read.
        var copy = Read<Dictionary<string, string>>(CopyPtr());
        // A missing table and a missing name both give an empty string; for example, Copy on a
        // name the table lacks returns empty.
        return copy is not null && copy.TryGetValue(name, out var value) ? value : "";
    }

    /// <summary>
    /// Returns an empty string when the bridge gives nothing, as the other line builders here do.
    /// </summary>
    public static string AllowanceLine(string remaining, string limit, bool trial) =>
        Take(AllowanceLinePtr(remaining, limit, trial ? 1 : 0)) ?? "";

    /// <summary>Naming a saved API key's provider, whether or not the key is saved on this computer.</summary>
    public static string OwnKeyLine(string provider, bool keySaved) =>
        Take(OwnKeyLinePtr(provider, keySaved ? 1 : 0)) ?? "";

    /// <summary>
    /// Both caption forms come back in one record. On failure both are empty strings, never a null
    /// record.
    /// </summary>
    public static Caption FieldCaption(string answerer, string provider,
        string remaining, string limit, bool trial, bool namesHidden) =>
        Read<Caption>(FieldCaptionPtr(answerer, provider, remaining, limit,
            trial ? 1 : 0, namesHidden ? 1 : 0))
        ?? new Caption("", "");

    /// <summary>
    /// measured and namesHidden cross as 1 or 0; the empty fallback is the same as in FieldCaption.
    /// </summary>
    public static Caption OwnKeyWhenUsedUpCaption(string provider, bool measured, bool namesHidden) =>
        Read<Caption>(OwnKeyUsedUpCaptionPtr(provider, measured ? 1 : 0, namesHidden ? 1 : 0))
        ?? new Caption("", "");

    /// <summary>
    /// Any nonzero result means the gate offers preferences for that reason token.
    /// </summary>
    public static bool OffersPreferences(string reasonToken) =>
        OffersPreferencesRaw(reasonToken) != 0;

    /// <summary>The localized sentence for when the allowance resets, or null.</summary>
    public static string? AllowanceResets(string? resetsOn, string locale) =>
        Take(AllowanceResetsPtr(resetsOn, locale));

    /// <summary>Our own words for a cloud model's unusable answer.</summary>
    public static string ProviderRefusal(string refusal) =>
        Take(ProviderRefusalPtr(refusal)) ?? "not_reached";

    /// <summary>The request for a cloud model.</summary>
    public sealed record Post(
        [property: JsonPropertyName("url")] string Url,
        [property: JsonPropertyName("body")] string Body,
        Dictionary<string, string> Headers,
        [property: JsonPropertyName("timeout")] double Timeout);

    /// <summary>
    /// Returns null rather than a fallback when the bridge gives nothing, so the result must be
    /// checked before a request is built from it. thinks crosses as 1 or 0.
    /// </summary>
    public static Post? ProviderPost(string providerJson, string requestJson, string key, bool thinks) =>
        Read<Post>(ProviderPostPtr(providerJson, requestJson, key, thinks ? 1 : 0));

    /// <summary>
    /// A nonzero result from the bridge means true.
    /// </summary>
    public static bool ProviderThinks(string showReply) =>
        ProviderThinksRaw(showReply) != 0;

    /// <summary>A cloud model's answer. Exactly one of both is set.</summary>
    public sealed record Outcome(
        [property: JsonPropertyName("plan")] string? Plan,
        [property: JsonPropertyName("refusal")] string? Refusal);

    /// <summary>
    /// Reading a cloud model's reply. A failure is that answer's own refusal.
    /// </summary>
    public static Outcome ProviderOutcome(string providerJson, int? status, string? body)
    {
        // A missing status crosses as -1, a value no HTTP status takes. For example, a call made
        // with a null status arrives at the bridge as -1. An unreadable result falls back to the
        // refusal not_reached with no plan.
        return Read<Outcome>(ProviderOutcomePtr(providerJson, status ?? -1, body))
            ?? new Outcome(null, "not_reached");
    }

    /// <summary>The reading's JSON body plus the app's wire headers, in one portable shape.</summary>
    public static string? ServerBody(string? requestJson, string licenseKey,
        string fingerprint, string appVersion, string? followup_token) =>
        Take(ServerBodyPtr(requestJson, licenseKey, fingerprint, appVersion,
            NullIfEmpty(followup_token)));

    /// <summary>What the service said for one answer.</summary>
    public sealed record ServerReply(
        [property: JsonPropertyName("plan")] string? Plan,
        [property: JsonPropertyName("refusal")] string? Refusal,
        int? RemainingToday,
        [property: JsonPropertyName("allowance")] CloudReadingNative.Allowance Allowance,
        [property: JsonPropertyName("followupToken")] string? FollowupToken)
    {
        /// <summary>
        /// Shared fallback reply: refusal not_reached, no plan, no remaining count and no follow-up
        /// token. Allowance is set to null through default!, despite its non-nullable type, so code
        /// reading it from this instance gets null.
        /// </summary>
        public static readonly ServerReply NotReached =
            new(null, "not_reached", null, default!, null);
    }

    /// <summary>One answer's report.</summary>
    public static ServerReply ReadServerReply(string? replyText)
    {
        // Any missing or unparsable reply returns the single NotReached instance, so every such
        // failure yields the same object.
        return Read<ServerReply>(ServerReplyPtr(replyText)) ?? ServerReply.NotReached;
    }

    /// <summary>The report with every field the incoming one does not report filled in from the known one.</summary>
    public static CloudReadingNative.Allowance Merged(CloudReadingNative.Allowance incoming,
        CloudReadingNative.Allowance known)
    {
        // Both reports are serialized with default options and merged inside the bridge.
        var json = JsonSerializer.Serialize(incoming);
        var knownJson = JsonSerializer.Serialize(known);
        // If the merged result cannot be read, incoming is returned as given, with none of the
        // known report's fields filled in.
        return Read<CloudReadingNative.Allowance>(MergedPtr(json, knownJson)) ?? incoming;
    }

    /// <summary>The mask that restores this reply's table back to the question's names.</summary>
    public static string? NameMask(nint handle) => Take(NameMaskPtr(handle));

    /// <summary>
    /// Pairs Sent, the outgoing text, with Restore; the token-taking calls below follow
    /// SeamQuestion or SeamReading in the seam flow.
    /// </summary>
    public sealed record Seam(
        [property: JsonPropertyName("sent")] string Sent,
        [property: JsonPropertyName("restore")] string Restore);

    /// <summary>
    /// Returns null when the bridge gives nothing; hidesNames crosses as 1 or 0.
    /// </summary>
    public static Seam? SeamQuestion(nint handle, string? requestJson, bool hidesNames) =>
        Read<Seam>(SeamQuestionPtr(handle, requestJson, hidesNames ? 1 : 0));

    /// <summary>
    /// Returns null when the bridge gives nothing; there is no fallback, so the caller must handle
    /// the missing case.
    /// </summary>
    public static string? RestorePlan(string token, string? planJson) =>
        Take(RestorePlanPtr(token, planJson));

    /// <summary>
    /// Like SeamQuestion, but it takes mask text instead of a handle; NameMask returns mask text
    /// from a handle, and an empty or absent mask may be passed as null.
    /// </summary>
    public static Seam? SeamReading(string? requestJson, bool hidesNames, string? maskJson) =>
        Read<Seam>(SeamReadingPtr(requestJson, hidesNames ? 1 : 0, maskJson));

    /// <summary>
    /// A null result from the bridge is passed through unchanged.
    /// </summary>
    public static string? RestoreReading(string token, string text) =>
        Take(RestoreReadingPtr(token, text));

    /// <summary>
    /// No result comes back, so there is nothing to read or free; the token is handed to the bridge
    /// as a UTF-8 string.
    /// </summary>
    public static void Forget(string token) => ForgetRaw(token);
}
