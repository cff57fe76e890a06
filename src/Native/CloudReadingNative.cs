using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>
/// Odczyt AI po stronie Windowsa. Każdą decyzję podejmuje rdzeń eksportowany z <c>StratumBridge</c>;
/// ta klasa jedynie marshaluje wywołania P/Invoke i odczytuje zwrócony JSON.
/// </summary>
public static partial class CloudReadingNative
{
    private const string Dll = "StratumBridge";

    /// <summary>
    /// Case-insensitive matching is load-bearing. Allowance.Remaining, Allowance.Limit,
    /// LocalMenu.Models and ModelInfoResult.Context have no JsonPropertyName, so they bind to the
    /// core's lower-case keys ("remaining", "limit", "models", "context") only because of this
    /// setting.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// This is the verdict used whenever the core's JSON cannot be read. It carries no reading, the
    /// "provider_failed" refusal and no line, allows a retry (canRetry true) and does not offer an
    /// own key. Because Refusal is set, IsReading is always false for it.
    /// </summary>
    private static readonly Outcome Unreadable = new(null, "provider_failed", null, true, false);

    // ── request ────────────────────────────────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_request(nint handle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisID);

    /// <summary>
    /// The core answers with a C int; any non-zero value means the request fits.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int stratum_cloud_reading_fits(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

    /// <summary>
    /// Żądanie odczytu dla analizy o podanym identyfikatorze. <c>null</c>, gdy rdzeń nie zbudował żądania.
    /// </summary>
    public static string? Request(nint handle, string analysisID)
        => Take(stratum_cloud_reading_request(handle, analysisID));

    /// <summary>Czy żądanie mieści się w limitach rozmiaru rdzenia.</summary>
    public static bool Fits(string requestJson) => stratum_cloud_reading_fits(requestJson) != 0;

    /// <summary>
    /// A null licenseKey or appVersion is marshalled as a null pointer, not as an empty string.
    /// Strings marshalled as LPUTF8Str are temporary UTF-8 copies released after the call returns,
    /// so the core must copy anything it keeps.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_allowance_body(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? licenseKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fingerprint,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? appVersion);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_server_body(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? licenseKey,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fingerprint,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? appVersion);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_server_outcome(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string replyJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_server_allowance(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? replyJson);

    /// <summary>Ciało żądania stanu limitu wysyłanego do serwera.</summary>
    public static string? AllowanceBody(string? licenseKey, string fingerprint, string? appVersion)
        => Take(stratum_cloud_reading_allowance_body(licenseKey, fingerprint, appVersion));

    /// <summary>
    /// Ciało żądania odczytu wysyłanego do serwera. <c>null</c>, gdy rdzeń nie zbudował ciała.
    /// </summary>
    public static string? ServerBody(string requestJson, string? licenseKey,
        string fingerprint, string? appVersion)
        => Take(stratum_cloud_reading_server_body(requestJson, licenseKey, fingerprint, appVersion));

    /// <summary>
    /// Werdykt z odpowiedzi serwera na odczyt. Nieczytelna odpowiedź daje odmowę, którą można ponowić.
    /// </summary>
    public static Outcome ServerOutcome(string replyJson)
        => Read<Outcome>(stratum_cloud_reading_server_outcome(replyJson)) ?? Unreadable;

    /// <summary>
    /// Stan limitu z odpowiedzi serwera; <c>null</c> przy braku odpowiedzi albo gdy rdzeń jej nie odczytał.
    /// </summary>
    public static Allowance? ServerAllowance(string? replyJson)
        => replyJson is null ? null : Read<Allowance>(stratum_cloud_reading_server_allowance(replyJson));

    // ── provider ───────────────────────────────────────────────────────────

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_providers(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? pipelineJson);

    /// <summary>
    /// ollamaModel is non-nullable here, and ProviderFor defaults it to "", so the core always
    /// receives a string for it.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_provider(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string customEndpoint,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string customModel,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? pipelineJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ollamaModel);

    /// <summary>
    /// This takes no input, so the picker entries depend only on the core.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_picker();

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_local_menu(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tagsBody,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? stored);

    /// <summary>
    /// A null result means the provider has no model card to request, or the core's answer could
    /// not be read; callers cannot tell these apart.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_model_info_post(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson);

    /// <summary>
    /// status is the HTTP status of the model-card reply. body may be null when no body was
    /// received.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_model_info(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        int status,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? body);

    /// <summary>
    /// pass and draft may be null; the core decides what a missing value means for the round.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_pass_body(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? pass,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? draft);

    /// <summary>
    /// key is non-nullable, so callers must pass a string even when the provider needs no key. A
    /// failed answer gives an empty header set, not null.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_pass_headers(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key);

    /// <summary>
    /// modelContext is 0 when the caller does not know the model's window; PassParse maps a missing
    /// value to 0.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_pass_parse(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson,
        int status,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? body,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? sentBody,
        int modelContext);

    /// <summary>
    /// The refusal token is forwarded as is; the core decides the "failed" value.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_pass_failed(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string refusal);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_draft(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string writeJson);

    /// <summary>
    /// An unreadable verdict falls back to the retryable "provider_failed" refusal, as with
    /// ServerOutcome.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_accept(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string writeJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string checkJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_refusal(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string refusal);

    /// <summary>
    /// Booleans cross the boundary as ints (0 or 1), and times are Unix seconds as doubles.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_offer(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string state,
        double updatesUntilUnix,
        double nowUnix,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string includedToken,
        int remaining,
        int ownKeyReady,
        int prefersOwnKey,
        int onThisComputer);

    /// <summary>
    /// Readiness values are passed as strings here, while Offer takes the own-key and preference
    /// flags as ints.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_offer_by_answerer(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string answerer,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string state,
        double updatesUntilUnix,
        double nowUnix,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string includedToken,
        int remaining,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string readiness,
        int ownKeyWhenUsedUp,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string ownKeyReadiness);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_caption_own_key_used_up(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string provider,
        int measured);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_copy();

    /// <summary>
    /// remaining and limit are passed as text and may be null; CaptionIncluded forwards them
    /// unchanged.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_caption_included(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? remaining,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? limit,
        int trial);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_caption_own_key(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string provider);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_caption_local(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? model);

    /// <summary>
    /// Progress turns a null source into "" before the call, so the non-nullable native parameter
    /// never receives a null pointer.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_progress(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string source);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_footer(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string providerJson);

    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern nint stratum_cloud_reading_defaults();

    /// <summary>
    /// This release call is used only by Take and must only receive pointers the core returned.
    /// </summary>
    [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void stratum_string_free(nint p);

    /// <summary>
    /// This caches whatever the first call produced, including the hard-coded fallback below. If
    /// the core cannot answer on first access, the fallback values stay in use for the rest of the
    /// process. There is no lock, so concurrent first calls may each ask the core before one result
    /// wins.
    /// </summary>
    private static Defaults? _defaults;

    /// <summary>Wartości domyślne, pobrane raz z rdzenia.</summary>
    public static Defaults Default => _defaults
        ??= Read<Defaults>(stratum_cloud_reading_defaults()) ?? new Defaults(
            Allowed: false, PrefersOwnKey: false,
            ProviderId: "anthropic", CustomId: "custom", OllamaId: "ollama",
            ProviderTimeout: 120, LocalListTimeout: 5,
            OllamaTagsUrl: "http://127.0.0.1:11434/api/tags",
            ServerTimeout: 90,
            AllowancePath: "/api/v1/explain/allowance",
            ReadingPath: "/api/v1/explain/reading");

    private static string? Take(nint ptr)
    {
        // Every pointer the core returns must pass through Take exactly once. Take is the only
        // place that frees it, so skipping Take leaks the string and calling it twice frees it
        // twice. A zero pointer means the core produced nothing and is never handed to
        // stratum_string_free.
        if (ptr == nint.Zero) return null;
        // The free sits in finally so the native buffer is released even if copying it out throws.
        // The managed copy returned here is independent of the freed memory.
        try { return Marshal.PtrToStringUTF8(ptr); }
        finally { stratum_string_free(ptr); }
    }

    private static T? Read<T>(nint ptr) where T : class
    {
        var s = Take(ptr);
        // An empty string is handled like a zero pointer, so callers get null and apply their own
        // fallback instead of deserializing "".
        if (string.IsNullOrEmpty(s)) return null;
        // Only JsonException is turned into null; any other exception from deserialization reaches
        // the caller. The JSON literal "null" also deserializes to null here.
        try { return JsonSerializer.Deserialize<T>(s, Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>Dostawca odczytany z JSON-a w kształcie rdzenia; <c>null</c>, gdy JSON jest pusty lub błędny.</summary>
    internal static Provider? ProviderFromWire(string? json)
    {
        // Null and "" are rejected before deserializing, which matches Read's treatment of an
        // empty answer.
        if (string.IsNullOrEmpty(json)) return null;
        try { return ToProvider(JsonSerializer.Deserialize<ProviderWire>(json, Json)); }
        catch (JsonException) { return null; }
    }

    /// <summary>The provider a wire entry describes, carrying the core's provider object as
    /// JSON; its id is that object's <c>id</c>, the object itself when it is a string, or the name
    /// of its one case. Null when there is no entry or no id.</summary>
    private static Provider? ToProvider(ProviderWire? wire)
    {
        if (wire is null) return null;
        var p = wire.Provider;
        string? id = p.ValueKind switch
        {
            JsonValueKind.String => p.GetString(),
            JsonValueKind.Object when p.TryGetProperty("id", out var v) && v.ValueKind == JsonValueKind.String => v.GetString(),
            JsonValueKind.Object when p.EnumerateObject().Count() == 1 => p.EnumerateObject().First().Name,
            _ => null,
        };
        if (string.IsNullOrEmpty(id)) return null;
        return new Provider(id, p.GetRawText(), wire.Measured, wire.DisplayName ?? id, wire.Usable,
            wire.NeedsKey, wire.OnThisComputer, wire.NeedsCloudConsent, wire.Timeout,
            wire.UnusableRefusal ?? "provider_unset", wire.UnreachableRefusal ?? "provider_failed");
    }

    /// <summary>Lista dostawców dla podanego potoku, w kolejności rdzenia.</summary>
    public static IReadOnlyList<Provider> Providers(string? pipelineJson)
    {
        var list = new List<Provider>();
        // An empty pipeline string is sent as a null pointer, so the core sees "no pipeline"
        // rather than an empty document. An unreadable list becomes an empty list, not null.
        var wires = Read<List<ProviderWire>>(stratum_cloud_reading_providers(NullIfEmpty(pipelineJson)))
                    ?? new List<ProviderWire>();
        foreach (var wire in wires)
        {
            var provider = ToProvider(wire);
            // Entries that ToProvider turns into null are dropped. The rest keep the core's order,
            // so for example three wire entries with one rejected give a two-item list.
            if (provider is not null) list.Add(provider);
        }
        return list;
    }

    /// <summary>Dostawca o danym identyfikatorze, z ustawieniami własnego punktu końcowego i modelu lokalnego.</summary>
    public static Provider? ProviderFor(string id, string customEndpoint, string customModel,
        string? pipelineJson, string ollamaModel = "")
        => ToProvider(Read<ProviderWire>(stratum_cloud_reading_provider(id, customEndpoint, customModel,
            NullIfEmpty(pipelineJson), ollamaModel)));

    /// <summary>Pozycje wyboru dostawcy.</summary>
    public static IReadOnlyList<PickerChoice> Picker()
        => Read<List<PickerChoice>>(stratum_cloud_reading_picker()) ?? new List<PickerChoice>();

    /// <summary>Podpis pozycji z własnym kluczem po wyczerpaniu limitu.</summary>
    public static string CaptionOwnKeyWhenUsedUp(string provider, bool measured)
        => Take(stratum_cloud_reading_caption_own_key_used_up(provider, measured ? 1 : 0)) ?? "";

    /// <summary>
    /// Zlokalizowany tekst z tabeli rdzenia dla podanej nazwy; pusty, gdy takiego tekstu nie ma.
    /// </summary>
    public static string Copy(string name)
    {
        // Each call crosses into the core and deserializes the whole table again; nothing is
        // cached here. A missing table and a missing name both give "".
        var table = Read<Dictionary<string, string>>(stratum_cloud_reading_copy());
        return table is not null && table.TryGetValue(name, out var text) ? text : "";
    }

    /// <summary>Podpis pozycji dofinansowanej: z pozostałym limitem albo bez niego.</summary>
    public static string CaptionIncluded(string? remaining, string? limit, bool trial)
        => Take(stratum_cloud_reading_caption_included(remaining, limit, trial ? 1 : 0)) ?? "";

    /// <summary>Podpis pozycji z własnym kluczem.</summary>
    public static string CaptionOwnKey(string provider)
        => Take(stratum_cloud_reading_caption_own_key(provider)) ?? "";

    /// <summary>Podpis pozycji lokalnej, nazwanej modelem.</summary>
    public static string CaptionLocal(string? model)
        => Take(stratum_cloud_reading_caption_local(model)) ?? "";

    /// <summary>Fraza postępu dla podanego źródła.</summary>
    public static string Progress(string source) => Take(stratum_cloud_reading_progress(source ?? "")) ?? "";

    /// <summary>Adnotacja pod odpowiedzią dla danego dostawcy.</summary>
    public static string Footer(string providerJson) => Take(stratum_cloud_reading_footer(providerJson)) ?? "";

    /// <summary>
    /// Menu lokalnych modeli z odpowiedzi <c>/api/tags</c>. Gdy rdzeń nie odpowie, menu jest puste,
    /// a zapamiętany model zostaje wybrany.
    /// </summary>
    public static LocalMenu ModelMenu(string? tagsBody, string? stored)
        => Read<LocalMenu>(stratum_cloud_reading_local_menu(tagsBody, stored))
           ?? new LocalMenu(new List<string>(), stored, null);

    /// <summary>Żądanie karty wybranego modelu; <c>null</c>, gdy dostawca go nie przewiduje.</summary>
    public static Post? ModelInfoPost(string providerJson)
        => Read<Post>(stratum_cloud_reading_model_info_post(providerJson));

    /// <summary>
    /// Ciało żądania jednej rundy u dostawcy. <c>null</c>, gdy rdzeń nie zbudował ciała.
    /// </summary>
    public static string? PassBody(string providerJson, string? pass, string requestJson, string? draft)
        => Take(stratum_cloud_reading_pass_body(providerJson, pass, requestJson, draft));

    /// <summary>Nagłówki żądania do dostawcy, w kolejności rdzenia.</summary>
    public static IReadOnlyDictionary<string, string> PassHeaders(string providerJson, string key)
        => Read<Dictionary<string, string>>(stratum_cloud_reading_pass_headers(providerJson, key))
           ?? new Dictionary<string, string>();

    /// <summary>
    /// Odpowiedź dostawcy przetłumaczona przez rdzeń; nieudane tłumaczenie daje kształt <c>failed</c>.
    /// </summary>
    public static string PassParse(string providerJson, int status, string? body,
        string? sentBody = null, int? modelContext = null)
        => Take(stratum_cloud_reading_pass_parse(providerJson, status, body, sentBody, modelContext ?? 0))
           ?? PassFailed("provider_failed");

    /// <summary>Kształt dostawcy z polem <c>failed</c> dla podanej odmowy.</summary>
    public static string PassFailed(string refusal)
        => Take(stratum_cloud_reading_pass_failed(refusal)) ?? "{\"failed\":\"provider_failed\"}";

    /// <summary>Szkic odpowiedzi zbudowany przez rdzeń; <c>null</c>, gdy go nie ma.</summary>
    public static string? Draft(string writeJson) => Take(stratum_cloud_reading_draft(writeJson));

    /// <summary>Werdykt rdzenia dla napisanej odpowiedzi i jej kontroli.</summary>
    public static Outcome Accept(string writeJson, string checkJson)
        => Read<Outcome>(stratum_cloud_reading_accept(writeJson, checkJson)) ?? Unreadable;

    /// <summary>Werdykt odmowy dla podanego tokenu.</summary>
    public static Outcome Refusal(string token)
        => Read<Outcome>(stratum_cloud_reading_refusal(token)) ?? Unreadable;

    /// <summary>
    /// This is shared by the pipeline parameters so "" and null reach the core the same way.
    /// </summary>
    private static string? NullIfEmpty(string? text) => string.IsNullOrEmpty(text) ? null : text;

    // ── kształty ───────────────────────────────────────────────────────────

    /// <summary>Wynik odczytu: tekst odczytu albo odmowa z opisem.</summary>
    public sealed record Outcome(
        [property: JsonPropertyName("reading")] string? Reading,
        [property: JsonPropertyName("refusal")] string? Refusal,
        [property: JsonPropertyName("line")] string? Line,
        [property: JsonPropertyName("canRetry")] bool CanRetry,
        [property: JsonPropertyName("offersOwnKey")] bool OffersOwnKey)
    {
        /// <summary>Czy wynik jest odczytem, a nie odmową.</summary>
        public bool IsReading => !string.IsNullOrEmpty(Reading) && Refusal is null;
    }

    /// <summary>Oferta źródła odpowiedzi: dofinansowane, własny klucz albo model lokalny.</summary>
    public sealed record Offer(
        [property: JsonPropertyName("source")] string? Source,
        [property: JsonPropertyName("refusal")] string? Refusal,
        [property: JsonPropertyName("line")] string? Line,
        [property: JsonPropertyName("offersOwnKey")] bool OffersOwnKey)
    {
        /// <summary>
        /// These are the values Offer.Source takes; IsOffered checks only that Source is non-null,
        /// not which one of these it is.
        /// </summary>
        public const string Included = "included";
        public const string OwnKey = "own_key";
        public const string Local = "local";

        /// <summary>Czy jakieś źródło zostało zaoferowane.</summary>
        public bool IsOffered => Source is not null;
    }

    /// <summary>Dostawca odpowiedzi wraz z jego JSON-em w kształcie rdzenia.</summary>
    public sealed partial record Provider(
        string Id,
        string ProviderJson,
        bool Measured,
        string DisplayName,
        bool Usable,
        bool NeedsKey = true,
        bool OnThisComputer = false,
        bool NeedsCloudConsent = true,
        double Timeout = 120,
        string UnusableRefusal = "provider_unset",
        string UnreachableRefusal = "provider_failed");

    /// <summary>Pozycja wyboru dostawcy.</summary>
    public sealed record PickerChoice(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("label")] string Label);

    /// <summary>
    /// Odpowiedź serwera na żądanie stanu limitu.
    /// </summary>
    public sealed record Allowance(
        [property: JsonPropertyName("included")] string? Included,
        int? Remaining,
        int? Limit,
        [property: JsonPropertyName("isTrial")] bool IsTrial,
        [property: JsonPropertyName("resetsOn")] string? ResetsOn,
        [property: JsonPropertyName("pipelineJSON")] string? PipelineJson)
    {
        /// <summary>
        /// This is the placeholder allowance when the server state is not known. Included is the
        /// text "unknown", and there are no counts, reset date or pipeline.
        /// </summary>
        public static readonly Allowance Unknown = new(
            Included: "unknown", Remaining: null, Limit: null, IsTrial: false,
            ResetsOn: null, PipelineJson: null);
    }

    /// <summary>
    /// Wartości domyślne: identyfikatory dostawców, limity czasu, adres listy modeli lokalnych i ścieżki serwera.
    /// </summary>
    public sealed record Defaults(
        [property: JsonPropertyName("allowed")] bool Allowed,
        [property: JsonPropertyName("prefersOwnKey")] bool PrefersOwnKey,
        [property: JsonPropertyName("providerID")] string ProviderId,
        [property: JsonPropertyName("customID")] string CustomId,
        [property: JsonPropertyName("ollamaID")] string OllamaId,
        [property: JsonPropertyName("providerTimeout")] double ProviderTimeout,
        [property: JsonPropertyName("localListTimeout")] double LocalListTimeout,
        [property: JsonPropertyName("ollamaTagsURL")] string? OllamaTagsUrl,
        [property: JsonPropertyName("serverTimeout")] double ServerTimeout,
        [property: JsonPropertyName("allowancePath")] string? AllowancePath,
        [property: JsonPropertyName("readingPath")] string? ReadingPath);

    /// <summary>
    /// Menu lokalnych modeli z listy <c>/api/tags</c>.
    /// </summary>
    public sealed record LocalMenu(
        List<string> Models,
        [property: JsonPropertyName("selected")] string? Selected,
        [property: JsonPropertyName("note")] string? Note);

    /// <summary>
    /// Rozmiar okna modelu odczytany z jego karty albo powód niepowodzenia.
    /// </summary>
    public sealed record ModelInfoResult(int? Context,
        [property: JsonPropertyName("failed")] string? Failed);

    /// <summary>
    /// Żądanie POST zbudowane przez rdzeń: adres, ciało i limit czasu.
    /// </summary>
    public sealed record Post(
        [property: JsonPropertyName("url")] string Url,
        [property: JsonPropertyName("body")] string Body,
        [property: JsonPropertyName("timeout")] double Timeout);

    /// <summary>
    /// Provider is kept as a raw JsonElement so the core's provider object can be carried forward
    /// without this side interpreting it.
    /// </summary>
    private sealed record ProviderWire(
        [property: JsonPropertyName("provider")] JsonElement Provider,
        [property: JsonPropertyName("measured")] bool Measured,
        [property: JsonPropertyName("displayName")] string DisplayName,
        [property: JsonPropertyName("usable")] bool Usable,
        [property: JsonPropertyName("needsKey")] bool NeedsKey,
        [property: JsonPropertyName("onThisComputer")] bool OnThisComputer,
        [property: JsonPropertyName("needsCloudConsent")] bool NeedsCloudConsent,
        [property: JsonPropertyName("timeout")] double Timeout,
        [property: JsonPropertyName("unusableRefusal")] string UnusableRefusal,
        [property: JsonPropertyName("unreachableRefusal")] string UnreachableRefusal);
}
