using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows;
using StratumWin.Model;

namespace StratumWin.Native;

/// <summary>
/// Owns a Stratum Dataset handle (and its rows / columns / change signal). The analysis menu
/// sheets borrow it via <see cref="IDisplayRowSource"/> to read column metadata and cells during
/// Create/Recalc. Every operation delegates to Rust.
/// </summary>
public sealed partial class Dataset : IDisposable, IDisplayRowSource
{
    /// <summary>
    /// Plan the reply turn for a sibling that is AWAITING entry: validate the typed text as the
    /// answer to the decision it carries (a number against the source's valid range, spelled-out
    /// numbers accepted; a BOOLEAN choice answered with yes/no or on/off, normalised to the option
    /// keyword, so the forward parse cannot lose it to an unquoted 'no'/'yes' literal; free text
    /// for the rest), take the answered fields as the turn's workings, and advance the analysis'
    /// conversation one step on the single honest writer. The returned <c>{kind,text,args,error}</c>
    /// reply plan lets the menu re-render that same run with the answer supplied — the user never
    /// retypes the workings.
    /// </summary>
    public string AskReplyPlan(string pendingJson, string typed)
        => StratumNative.TakeString(StratumNative.AskReplyPlanPtr(_handle, pendingJson ?? "", typed ?? ""));

    /// <summary>
    /// Decide a locally-typed pending request with NO model: when every missing field settles to a
    /// registry constant, the whole request is a housekeeping chore and no model is consulted (the
    /// focused catalogue constrains a one-type request to a handful of bodies and those fields to
    /// <c>Ref</c>s). None of the three builds decides locally, so the routing question is settled
    /// once, in Rust — the Recalculate discipline — and this method finishes the chain: schema-gate
    /// the assembled body BEFORE any flag, chart or paper, then run the shared tail once, the same
    /// tail a model request falls through. Returns a JSON outcome: {"create","answerText"} once
    /// decided, {"model",...} when nothing local can settle every field, {"err"} when it decided
    /// but is refused (the host replies with it and lets the model offer; the validator arbitrates
    /// without a model), or {"core",...} for the core's own refusals (asks and errors).
    /// </summary>
    public string AskLocalDecide(string replyJson, string requestJson)
        => StratumNative.TakeString(StratumNative.AskLocalDecidePtr(
            _handle, replyJson ?? "", requestJson ?? ""));

    /// <summary>
    /// Choose the route for a request the local resolver refused (Rust's choice): undecided
    /// towards cloud — these chores are the work that needs the model, and only the resolver's
    /// model-free speed contract lets the honesty flag suppress the cloud offer, so discarding that
    /// contract must put the cloud offer back. A terminal or cloud-ready device without the model
    /// declines when declining is offered and flags an identifier-columns program (a
    /// formula-then-model chain is the pair reaching `.model`); otherwise — or when this device
    /// cannot reach the cloud — the request falls to the local model; and when a handoff is in
    /// progress the typed task is retained and the apology offered instead, so a closing terminal
    /// never stands on a route the device cannot serve. Also Rust's choice: a Rust-produced
    /// <c>{"model":true,...}</c> resolution is definitive — this path's routing reconstructed the
    /// request text, so the answer-needs-the-client clause it decides with must travel with the
    /// spoken request, and the client never re-derives the verdict. The client dispatches on the
    /// verdict and only supplies the device-local inputs. Returns the same
    /// {"core"}/{"model"}/{"create"}/{"answerText"}/{"err"} shapes as AskLocalDecide, plus
    /// {"engineUnable": bool} on the terminal-device verdict so the host words its client offer
    /// once for free-text and once for a picked type.
    /// </summary>
    public StratumWin.Model.AskAfterDoubt AskLocalDoubt(string replyJson, string requestJson,
        bool gateDoubted, string handOffToken, string locked)
        => StratumWin.Model.AskAfterDoubt.Parse(StratumNative.TakeString(
            StratumNative.AskLocalDoubtPtr(
                _handle, replyJson, requestJson ?? "", gateDoubted ? 1 : 0, handOffToken, locked)));

    /// <summary>
    /// Build the narrow, chart-bearing OFFER turn for a row of an offered multi-row program — Rust
    /// writes the <c>{"offer":…}</c> reply <c>respond.rs</c> reads itself, carrying the honest line
    /// and one row's chart, never the row's partitions. The menu immediately settles it — fresh
    /// model call, single pass → creates with the extras, retry → bare row, silence/garbage → the
    /// full plan — so the nice line is generated from the data and the contract holds on every
    /// outcome, and the ask turn is what lands on the board if the app closes first. <paramref
    /// name="locked"/> threads the drift ratchet of a decision, exactly as on the direct path.
    /// </summary>
    public StratumWin.Model.AskAnswer AskOfferBuild(string planJson, int index, string locked)
        => StratumWin.Model.AskAnswer.Parse(StratumNative.TakeString(
            StratumNative.AskOfferBuildPtr(_handle, planJson, index, locked)));

    // ---- The Ask layer's plan-and-phrase helpers (all JSON, all Rust) -------------------------

    /// <summary>
    /// Build the bare answer to a chosen row BY ITS PRINTED NUMBER (1-based) — Rust's
    /// <c>block_build_for_row</c>, the exact row the plan printed, and the index-addressed build
    /// the reserved-column SECOND pass re-addresses rows through.
    /// </summary>
    public StratumWin.Model.AskAnswer AskAnswerBuild(string planJson, int index, string locked)
        => StratumWin.Model.AskAnswer.Parse(StratumNative.TakeString(
            StratumNative.AskAnswerBuildPtr(_handle, planJson, index, locked)));

    /// <summary>
    /// The filing-time model call's BODY blocks (<c>ask_stack_naming_body_json</c>) — the plan's
    /// answerText and rows as COMPUTED BLOCKS for the model to NAME, its additive reply field
    /// <c>{"rows":["… — may match N of M"]}</c>. The coverage is the plan's derived fact, never
    /// the model's estimate.
    /// </summary>
    public string AskStackNamingBody(string planJson, string requestJson)
        => StratumNative.TakeString(StratumNative.AskStackNamingBodyPtr(
            _handle, planJson ?? "", requestJson ?? ""));

    /// <summary>
    /// Compose the short transcript turn a recorded request lands on the analysis' conversation
    /// (<c>analysis_turn_line_json</c>) — the one composer the native client makes all analyses'
    /// turns through (<c>stratum_analysis_apply_and_turn</c>), so the transcript the trust welcome
    /// reads is identical on every device. Intent text never rides a turn line. PURE — the same
    /// string the apply threads, so the host can evaluate the honest phrase FIRST (the
    /// self-narrating settle).
    /// </summary>
    public static string AskTurnLine(string kind, string detail)
        => StratumNative.TakeString(StratumNative.AskTurnLinePtr(kind, detail ?? ""));

    /// <summary>
    /// Plan the SETUP request of a stack STEP that commits a slot the request did not name
    /// (<c>ask_setup_request_json</c>): the value to the grounded resolver (a numeric identifier
    /// has an echo set, so it never travels) plus the matching auto-measure descriptor names for
    /// cells measures and an Identifier reads, OR/COAL for descriptors (they survive the drops).
    /// The named setup fields travel WITH the ask — the client can run a gated DOUBT (and its
    /// host path) on the core's answer to exactly what the setup ran. The affirmation re-request
    /// runs through ask, so it never writes and recalculates. <paramref name="stepToken"/> is the
    /// step's task string as it reads in `<ask>…</ask>`.
    /// </summary>
    public static StratumWin.Model.AskStackSetup StackSetup(
        string stepToken, string valueName = null, string descriptorName = null)
        => StratumWin.Model.AskStackSetup.Parse(StratumNative.TakeString(
            StratumNative.StackSetupPtr(stepToken, valueName ?? "", descriptorName ?? "")));

    /// <summary>
    /// Any non-zero native result counts as true.
    /// </summary>
    public bool AskCanExplain(string analysisID)
        => StratumNative.AskCanExplain(_handle, analysisID) != 0;
    /// <summary>The assembled reading for one analysis. Tiers and source tokens ride
    /// together as <see cref="StratumWin.Native.AssembledReading"/> cards; the
    /// cross-tab's source is constructed here so the statement and the next
    /// interpretation share one assembler.</summary>
    public StratumWin.Native.AskReading AskReading(string analysisID)
        => StratumWin.Native.AskReading.Of(_handle, analysisID);
    /// <summary>Ask.cs's whole-workbook merged reading (<c>cloud_reading_request_json</c>): every
    /// active analysis' claims plus run-grounded adjacent comparisons that survive as
    /// uncertainty notes beneath the union. <paramref name="analysisID"/> padds the claim with
    /// its n-line, the pair form every per-analysis consumer reads.</summary>
    public string CloudReadingRequest(string analysisID)
        => CloudReadingNative.Request(_handle, analysisID);

    /// <summary>
    /// The title comes straight from native code; a null reply passes through as null.
    /// </summary>
    public string AskReadingTitle(string analysisID)
        => StratumNative.TakeString(StratumNative.AskReadingTitlePtr(_handle, analysisID));
    public System.Collections.Generic.IReadOnlyList<string> AskReadingCards(string analysisID)
    {
        // The native pointer is consumed by TakeString, so this read happens once per call;
        // calling twice means two native round trips.
        var json = StratumNative.TakeString(StratumNative.AskReadingCardsPtr(_handle, analysisID));
        if (string.IsNullOrEmpty(json)) return System.Array.Empty<string>();
        // An empty or missing reply yields an empty list; a reply that decodes to JSON null yields
        // a fresh empty list. Malformed JSON is not caught here and throws to the caller.
        return JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(json) ?? new();
    }

    /// <summary>
    /// Answer a one-shot request (<c>ask_answer_json</c>). A build seed names the analysis made and,
    /// when it is one of a table's rows, the reserved column that completes the table.
    /// </summary>
    /// <param name="locked">The analysis the host has built and is watching — the drift test on an
    /// automatic recalculation (<see cref="AskRecalcJob.Finish"/>) reads it, so none is keyed on
    /// the stack head that may still be a full turn behind.</param>
    public StratumWin.Model.AskAnswer AskAnswer(string planJson, bool buildOutright = false,
        string locked = null)
        => StratumWin.Model.AskAnswer.Parse(StratumNative.TakeString(
            // building: 0 keeps the menu mode (grounding answers stand), 1 is automatic —
            // NEVER keyed on the reserved-column flag, the structural-design pass opens
            // chart-less, so keying on flags flipped the mode and silenced grounding.
            // buildOutright: the embraced chart's analysis builds OUTRIGHT — nothing reads the
            // answer except the validator's stat echo lines, and a pinned table is a fork the
            // confirmation either discards (silent rebuild) or overrides.
            StratumNative.AskAnswerBuildingPtr(_handle, planJson, buildOutright ? 1 : 0, locked)));

    /// <summary>
    /// An options chooser's list from the ADAPTER (chooser_options_json): the intent's live
    /// adapter applied UNTOUCHED to the seed override JSON built from the turn's reserved
    /// workings (each present value its core string — outcome/split through scalar_text_inner,
    /// second_factor/partner/measures through value_from_json_inner; absent fields are simply
    /// absent). The runner supplies the override from the <see cref="ChooserSeed"/> the ask turn
    /// carries, so the list is the adapter's own answer to that turn — nothing assembled
    /// host-side, and the same answer on every device.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ChooserOptions(
        string intent, string slot, ChooserSeed seed)
        => StratumWin.Model.ChooserSeed.NamesFromJson(StratumNative.TakeString(
            StratumNative.ChooserOptionsPtr(_handle, intent, slot,
                seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner, seed.MeasuresJson)));

    /// <summary>
    /// Build the chosen bundle's program from the ADAPTER (chooser_create_json): the intent's
    /// build phase closes its init parameters over the seed's reserved workings plus the
    /// listener's picks (SLOT=Name pairs as travels), then the locked single-pass hop recalcs the
    /// plan — the same program materialize and materialize_build run. <paramref name="fork"/> is
    /// the picked first exchange's opening word(s) ("" when the intent has no fork); <paramref
    /// name="chart"/> the picked chart's name ("" when the bundle types none); <paramref
    /// name="output"/> "auto"/"responses"/"cases" — "cases" pins java.Fork.mode builtin:Cases, so
    /// the surfaced table exists in index+text twins and no scratch splits anywhere. Returns the
    /// comma-separated kept reserved-column names (relevance order — the placement the listener
    /// sees; the cases build adds its geometry keys itself). Empty when the cell is refused: a
    /// slot pick the runner could not authorise, or a build that left nothing a table can read.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ChooserCreate(
        string intent, ChooserSeed seed, string fork, string chart, string output,
        string analysis = "")
        => (StratumNative.TakeString(StratumNative.ChooserCreatePickedPtr(
                _handle, intent,
                seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner, seed.MeasuresJson,
                fork, chart, output, analysis)) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// The intents the cell chooser is reachable from (<c>chooser_intents_json</c>) — two-slot
    /// adapters whose every improvisation names a literal slot. Group summaries ride OUT of the
    /// set: the set is how ask recognises a pair request to run rather than show.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> ChooserIntents()
        => (StratumNative.TakeString(StratumNative.ChooserIntentsPtr()) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Everything after a fork pick (chooser_fork_answers_for_json): the top answers of the seed's
    /// intent for the picked side — each intent's own build/factor walk read off one case, the
    /// same "lowest value first = dimension 1" ordering every picker uses.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ChooserForkAnswers(
        string intent, ChooserSeed seed, string fork)
        => (StratumNative.TakeString(StratumNative.ChooserForkAnswersForPtr(
                _handle, intent, seed.Outcome, seed.Split, seed.SecondFactor, seed.Partner,
                seed.MeasuresJson, fork)) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// The answers a FORK offers stripped of frames, labels and duplicates
    /// (<c>chooser_fork_answers_json</c>). The "no distinction" fork expands to one answer per
    /// data member in its frame's writing — the strip LEAVES the frame, so the enumeration
    /// rides out separately. A '*' comes whole (the arc's asterisk).
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> ChooserForkAnswers(string fork)
        => (StratumNative.TakeString(StratumNative.ChooserForkAnswersPtr(fork)) ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries);
    /// <summary>
    /// One column's declared measurement LEVEL (<c>workflow_column_level_rule</c>) — the Rust
    /// header string ("text" | "identifier" | "nominal" | "date" | "duration" | "numeric" |
    /// "ordinal" | "interval" | "ratio") that drives analysis applicability.
    /// </summary>
    public string ColumnLevelRule(int col)
        => StratumNative.TakeString(StratumNative.ColumnLevelRulePtr(_handle, col)) ?? "";

    /// <summary>
    /// Where the column's declared level came from: "declared" when the user (or a structural
    /// fact) set it, "inferred" when it's Stratum's first-pass guess (<c>inferLevel</c> in
    /// JS, the Tauri <c>column_level_provenance</c> path). The savebar and the column inspector
    /// key their certainty/empty-state rows off this.
    /// </summary>
    public string ColumnLevelProvenance(int col)
        => StratumNative.TakeString(StratumNative.ColumnLevelProvenancePtr(_handle, col)) ?? "inferred";

    /// <summary>
    /// Any provenance other than the exact string "declared", including the "inferred" fallback for
    /// a null reply, counts as not declared.
    /// </summary>
    public bool ColumnLevelIsDeclared(int col)
        => ColumnLevelProvenance(col) == "declared";

    /// <summary>
    /// The Define column's level/order catalogue section keys
    /// (<c>define_column_catalog_json</c> via <c>column_definition_sections_json</c>):
    /// level, order, values, missing — in os-window display order.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> ColumnDefinitionSections()
    {
        // A null or empty reply falls back to the four section keys in their display order, so the
        // Define sheet always has sections to draw.
        var raw = StratumNative.TakeString(StratumNative.ColumnDefinitionSectionsPtr());
        // Empty segments are dropped, so a trailing or doubled comma never makes a blank section.
        return string.IsNullOrEmpty(raw)
            ? new[] { "level", "order", "values", "missing" }
            : raw.Split(',').Where(x => x.Length > 0).ToList();
    }

    /// <summary>
    /// The shared Define seed as JSON (<c>column_definition_seed_json</c>, richer than the
    /// get_column summary: level + order + value_labels + missing + format + markers +
    /// storage_type). The native client keeps the raw seed JSON and re-encodes it on apply so
    /// nothing transcribes through C#.
    /// </summary>
    public string ColumnDefinitionSeed(int col)
        => StratumNative.TakeString(StratumNative.ColumnDefinitionSeedPtr(_handle, col)) ?? "";

    /// <summary>The column's OWN format template — null when it has none.</summary>
    public StratumWin.Native.ColumnFormatDto ColumnOwnFormat(int col)
    {
        // Null means the column has no own template; callers that need a panel shape use
        // ColumnUnformattedFormat instead.
        var raw = StratumNative.TakeString(StratumNative.ColumnOwnFormatPtr(_handle, col));
        return string.IsNullOrEmpty(raw) ? null
            : JsonSerializer.Deserialize<StratumWin.Native.ColumnFormatDto>(raw, JsonOpts);
    }

    /// <summary>The column as the format panel opens it — its own template, or the type default for an unformatted numeric.</summary>
    public StratumWin.Native.ColumnFormatDto ColumnUnformattedFormat(int col)
    {
        // Every failure path here returns a fresh default format rather than null, so the panel
        // can always bind to it.
        var raw = StratumNative.TakeString(StratumNative.ColumnUnformattedFormatPtr(_handle, col));
        return string.IsNullOrEmpty(raw)
            ? new StratumWin.Native.ColumnFormatDto()
            : (JsonSerializer.Deserialize<StratumWin.Native.ColumnFormatDto>(raw, JsonOpts)
               ?? new StratumWin.Native.ColumnFormatDto());
    }

    /// <summary>
    /// A format template's sample rendering (the panel's live preview, and the numeric rule's
    /// sample) — empty / "null" render as the em dash the panel shows when no format is set.
    /// </summary>
    public string ColumnFormatPreview(int col, StratumWin.Native.ColumnFormatDto format)
        => StratumNative.TakeString(StratumNative.ColumnFormatPreviewPtr(
               _handle, col, format == null ? "null"
                   : JsonSerializer.Serialize(format, JsonOpts))) ?? "—";

    /// <summary>The format panel shape a resulting type lands on (numeric ⇒ numeric, date ⇒ date, else none) — so the sheet can swap its format encoding when the Type picker changes.</summary>
    public static string ColumnFormatKindForType(string typeKey)
        => StratumNative.TakeString(StratumNative.ColumnFormatKindForTypePtr(typeKey)) ?? "none";

    /// <summary>
    /// Apply the Define column draft to the named targets — losers first, survivor LAST (the
    /// stable casefold identity). Returns how many columns took it.
    /// </summary>
    public int ApplyColumnDefinition(string seedJson, string draftJson,
        System.Collections.Generic.IEnumerable<string> targetNames)
        => StratumNative.ApplyColumnDefinition(_handle, seedJson, draftJson,
            JsonSerializer.Serialize(targetNames.ToList(), JsonOpts));

    /// <summary>
    /// The draft columns the apply REPLACED — as the loser names that fold into each
    /// survivor's one undo frame (<c>undo_replaces[]</c>).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ColumnDefinitionReplaces(
        string seedJson, string draftJson, System.Collections.Generic.IEnumerable<string> targetNames)
    {
        // The target names are serialised in enumeration order, so the native side sees the same
        // losers-first, survivor-last order the caller built.
        var raw = StratumNative.TakeString(StratumNative.ColumnDefinitionReplacesPtr(
            _handle, seedJson, draftJson,
            JsonSerializer.Serialize(targetNames.ToList(), JsonOpts)));
        // Empty reply means nothing was replaced; a JSON null decodes to an empty list rather than
        // null.
        return string.IsNullOrEmpty(raw)
            ? Array.Empty<string>()
            : JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(raw, JsonOpts)
                ?? new System.Collections.Generic.List<string>();
    }

    /// <summary>
    /// The level choices the column's current storage type offers — the Level popup's options.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> LevelOptionsForType(string typeKey)
    {
        // An unknown type key returns an empty option list, which leaves the Level popup with no
        // choices rather than failing.
        var raw = StratumNative.TakeString(StratumNative.LevelOptionsForTypePtr(typeKey));
        return string.IsNullOrEmpty(raw)
            ? Array.Empty<string>()
            : raw.Split(',').Where(x => x.Length > 0).ToList();
    }

    /// <summary>
    /// Rust-built levels that an ordered Factor may arrange. <paramref name="orderSource"/> uses
    /// ColumnInfoDto's existing identifier order: 0 = none, 1 = leading zeros, 2 = as entered.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> OrderableLevelsArranged(
        int col, int orderSource)
        => JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(
               StratumNative.TakeString(StratumNative.OrderableLevelsArrangedPtr(
                   _handle, col, orderSource)) ?? "[]", JsonOpts)
           ?? new System.Collections.Generic.List<string>();

    /// <summary>
    /// Per-listed-level Tier 1 descriptor overlays. Empty tier1.level entries are omitted.
    /// This is separate from ColumnMarkers' whole-column dataset markers.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<StratumWin.Native.ColumnDescriptorEntry>
        ColumnDescriptorEntries(int col)
    {
        // Empty reply and any decode failure both give an empty list, so a bad overlay never
        // blocks the column view.
        var json = StratumNative.TakeString(StratumNative.ColumnDescriptorEntriesPtr(_handle, col));
        if (string.IsNullOrEmpty(json)) return Array.Empty<StratumWin.Native.ColumnDescriptorEntry>();
        try
        {
            // The cast picks the IReadOnlyList type so the null-coalescing branch can return the
            // shared empty array.
            return (System.Collections.Generic.IReadOnlyList<StratumWin.Native.ColumnDescriptorEntry>)
                JsonSerializer.Deserialize<System.Collections.Generic.List<
                StratumWin.Native.ColumnDescriptorEntry>>(json, JsonOpts)
                ?? Array.Empty<StratumWin.Native.ColumnDescriptorEntry>();
        }
        catch { return Array.Empty<StratumWin.Native.ColumnDescriptorEntry>(); }
    }

    /// <summary>
    /// The column's activated dataset markers (workflow_column_markers) — the comma-free mirror
    /// of columns[].markers for the picker's filter flags, read LIVE because the header strings
    /// ship no markers array (only the active unit id ␟xxxx rides the directive, never consumed).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ColumnMarkers(int col)
    {
        // Splitting keeps empty segments, so a reply such as "a,,b" yields a blank marker entry.
        var raw = StratumNative.TakeString(StratumNative.ColumnMarkersPtr(_handle, col)) ?? "";
        return raw.Length > 0 ? raw.Split(',') : Array.Empty<string>();
    }

    /// <summary>
    /// Active dataset-marker ids, dense (workflow_active_markers) — the subject-field filter
    /// scope for columns that carry no per-column keys (statement columns, embedded.rs / Ask.cs).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ActiveMarkers()
    {
        // Same split rule as ColumnMarkers: an empty reply is an empty list, anything else is
        // split verbatim.
        var raw = StratumNative.TakeString(StratumNative.DatasetActiveMarkersPtr(_handle)) ?? "";
        return raw.Length > 0 ? raw.Split(',') : Array.Empty<string>();
    }

    /// <summary>
    /// The missing spec's live preview: (excluded, present) for the column under the draft spec —
    /// "excluded" is what the non-missing boolean variant's TRUE holds (two-way complement of
    /// "present"); false entries are NOT compared, only counted.
    /// </summary>
    public (int Excluded, int Present) MissingPreview(int col, Dataset.MissingSpecDto spec)
    {
        // A null spec travels as an empty string, not "null", so the native side sees no draft at
        // all.
        var json = spec == null ? "" : JsonSerializer.Serialize(spec, JsonOpts);
        // A null reply reads as "0,0", giving zero excluded and zero present.
        var raw = StratumNative.TakeString(StratumNative.MissingPreviewPtr(_handle, col, json)) ?? "0,0";
        return ParseExcludedPresent(raw);
    }

    /// <summary>
    /// Parses "excluded,present" with invariant culture, so a locale using comma or dot separators
    /// cannot change the result. Example: "3,17" gives (3, 17).
    /// </summary>
    private static (int Excluded, int Present) ParseExcludedPresent(string csv)
    {
        // "excluded,present" — the two ints the FFI pair packs, comma-joined
        // (<c>missing_preview_counts_ffi</c> in Rust).
        var parts = csv.Split(',');
        // A failed TryParse leaves the out value at 0, so a missing or malformed part reads as
        // zero rather than throwing; "x,5" gives (0, 5).
        int.TryParse(parts.Length > 0 ? parts[0] : "0",
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var e);
        // Any parts beyond the second are ignored.
        int.TryParse(parts.Length > 1 ? parts[1] : "0",
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var n);
        // The pair is returned in the same order the reply packs it.
        return (e, n);
    }

    /// <summary>True when any column carries value labels or declared user-missing codes — the
    /// m indicator's gate (<c>dataset_has_value_labels_or_missing_c</c> in Rust; Ask.cs's
    /// SetupDataInspector reads it).</summary>
    public bool HasValueLabelsOrMissing
        => StratumNative.HasValueLabelsOrMissing(_handle) != 0;

    /// <summary>True when the cell's raw token is in its column's declared user-missing code set —
    /// Rust's per-cell predicate; the inspector's Missing row composes the LIT use-chip name from
    /// this plus <see cref="MissingCodeLabel"/>.</summary>
    public bool CellIsUserMissing(long row, int col)
        => StratumNative.CellIsUserMissing(_handle, row, col) != 0;

    /// <summary>
    /// The caption preference (<c>workflow_select_labels_in_pickers_get/set</c>): when ON, pickers,
    /// analysis field captions, and formula autocomplete show the variable label — the display-only
    /// selector mode of the identifier→label reversibility contract (the reverse recoded-cell
    /// spelling is a macro-only per-call override, not this toggle).
    /// </summary>
    public bool UseLabelsInPickers
    {
        // The native int flag is treated as true for any non-zero value.
        get => StratumNative.UseLabelsInPickers(_handle) != 0;
        // Setting writes straight through; there is no local cache to keep in step.
        set => StratumNative.SetUseLabelsInPickers(_handle, value ? 1 : 0);
    }

    /// <summary>
    /// The picker/caption spelling of a column <b>name</b> (<c>display_name_for_column</c> in
    /// JS; Tauri <c>column_label_for_id</c>): with <see cref="UseLabelsInPickers"/> ON and a
    /// non-empty variable label, the label; otherwise the exact column id. Ask.cs uses it
    /// to caption statement chips and field lists ("spell every name the user met through its
    /// caption"). Total: an unknown name reads back as itself.
    /// </summary>
    public string ColumnLabelFor(string name)
    {
        // With captions off every name reads back unchanged, so no column lookup is made at all.
        if (!UseLabelsInPickers) return name;
        var names = ColumnNames;
        for (var i = 0; i < names.Count; i++)
            if (string.Equals(names[i], name, StringComparison.Ordinal))
                return ParameterLabel(i) is { Length: > 0 } l ? l : name;
        return name;
    }

    /// <summary>
    /// The variable label of a column (<c>workflow_parameter_label</c>) — the editable "Description"
    /// the column inspector captions identified columns with ("Description", or the legacy
    /// "Parameter label" if an old document stored one); the Store's file / paste import stamps it
    /// from the imported file. Always the plain label, whatever the select-labels mode — the
    /// inspector's Description editor must show and preserve it even while captions read
    /// identifiers. Empty when unset.
    /// </summary>
    public string ParameterLabel(int col)
        => StratumNative.TakeString(StratumNative.ParameterLabelPtr(_handle, col)) ?? "";

    /// <summary>
    /// The author naming — the one human word for a column: its variable label, else the column
    /// id, for every reader that surfaces more than a handful of names (the workspace rail's
    /// column list, the cell inspector, the formula new-column suggestion). The identifier IS the
    /// load form and rides the item's ToolTip verbatim, plus the label when one is named, so a
    /// name shown three places can never be shown three different ways and hovering always
    /// reveals what the name addresses.
    ///
    /// Total: an unknown name reads back as itself.
    /// </summary>
    public string DisplayName(string name)
    {
        // ColumnIndex returns a negative index for an unknown name; that name is returned as
        // given.
        var i = ColumnIndex(name);
        if (i < 0) return name;
        // The label is preferred whenever it is non-empty, whatever the select-labels mode, unlike
        // ColumnLabelFor above.
        return ParameterLabel(i) is { Length: > 0 } label ? label : name;
    }

    /// <summary>
    /// Whether the dataset declares column IDENTIFIERS (<c>dataset_has_column_identifiers</c> in Rust),
    /// which raises the caption gate to identifier-gray.
    /// </summary>
    public bool HasColumnIdentifiers
        => StratumNative.HasColumnIdentifiers(_handle) != 0;

    /// <summary>
    /// Preview a new column formula (<c>new_column_formula_preview_c</c>): a non-mutating trial of
    /// <paramref name="expr"/> against <c>_handle</c>'s live data. The reply's error comes back
    /// localized in <c>Error</c>; an empty <see cref="LabelPreviewResult"/> when nothing comes back
    /// or the reply does not decode.
    /// </summary>
    public LabelPreviewResult LabelFormulaPreview(string expr)
    {
        // The raw reply is kept so LocalizedOpError can read its error fields alongside the
        // decoded result.
        var raw = StratumNative.TakeString(StratumNative.LabelFormulaPreviewPtr(_handle, expr));
        // An empty reply gives a default result with no error, which callers cannot tell apart
        // from a decode failure.
        if (string.IsNullOrEmpty(raw)) return new LabelPreviewResult();
        try
        {
            var parsed = JsonSerializer.Deserialize<LabelPreviewResult>(raw, JsonOpts)
                ?? new LabelPreviewResult();
            // The decoded error is replaced by its localized form before returning.
            parsed.Error = LocalizedOpError(raw, parsed.Error);
            return parsed;
        }
        catch { return new LabelPreviewResult(); }
    }

    /// <summary>
    /// One column's navigator stats row (<c>workflow_navigator_column_stats</c>) — pure
    /// decoration, never a bare diagnose kernel. Unsupported stats read back with a null MeanSd.
    /// </summary>
    public NavigatorColumnStats ColumnStats(int col)
    {
        // The row comes straight from the native call; an empty reply or a decode failure gives a
        // default stats row.
        var raw = StratumNative.TakeString(StratumNative.ColumnStatsPtr(_handle, col));
        if (string.IsNullOrEmpty(raw)) return new NavigatorColumnStats();
        try
        {
            return JsonSerializer.Deserialize<NavigatorColumnStats>(raw, JsonOpts)
                ?? new NavigatorColumnStats();
        }
        catch { return new NavigatorColumnStats(); }
    }

    /// <summary>
    /// Phase 1 of the native-compute rule for column stats: the Rust prepare scan runs on the
    /// calling thread; <see cref="ColumnStatsJob.Finish"/> credits the SAME Rust diagnose-and-cache
    /// path the column header's rail actually renders from, so there is no background/foreground
    /// divergence anywhere. Null when the column does not exist.
    /// </summary>
    public StratumWin.Native.ColumnStatsJob PrepareColumnStats(int col)
    {
        // A zero native job handle means the column does not exist; the job object takes ownership
        // of a non-zero handle.
        var j = StratumNative.ColumnStatsPrepare(_handle, col);
        return j == IntPtr.Zero ? null : new StratumWin.Native.ColumnStatsJob(j);
    }

    /// <summary>
    /// Credits a finished column-stats prepare straight into the per-dataset diagnose cache (the exact
    /// <c>credit_diagnose_body</c> the foreground path uses) and reads the same per-column row
    /// <see cref="ColumnStats"/> would — so what the rail shows is the same Rust-cached body the header
    /// itself renders from, computed off the UI thread at deliberate points instead of lazily during a
    /// <c>measure</c> call, which is what produced the first-frame empty column header.
    /// </summary>
    internal StratumWin.Native.NavigatorColumnStats StoreColumnStats(IntPtr job)
    {
        // The job pointer is passed into the store call; this method does not release it, so its
        // lifetime stays with the ColumnStatsJob that owns it.
        var raw = StratumNative.TakeString(StratumNative.ColumnStatsStorePtr(_handle, job));
        if (string.IsNullOrEmpty(raw)) return new NavigatorColumnStats();
        try
        {
            return JsonSerializer.Deserialize<NavigatorColumnStats>(raw, JsonOpts)
                ?? new NavigatorColumnStats();
        }
        catch { return new NavigatorColumnStats(); }
    }

    /// <summary>
    /// The unified column rail's ROOT width (workflow_column_rail_width_get/set): ONE width for every
    /// column's rail (not derived per column), persisted with the workspace, clamped to
    /// [MinPaneWidthPx, PaneMaxWidthPx]. Detail rows inside the rail wrap rather than scroll
    /// horizontally, and resizing this root width reflows every column's rail identically.
    /// </summary>
    public double ColumnRailWidth
    {
        // No clamping happens on this side; the native setter owns the bounds.
        get => StratumNative.GetColumnRailWidth(_handle);
        set => StratumNative.SetColumnRailWidth(_handle, value);
    }

    /// <summary>
    /// Unified column-rail LAYOUT metrics as measured by Rust, surfaced for native Views that
    /// animate the rail the same way the web grid does — the root-width clamp bounds and the
    /// comfortable middle width — so no native client re-derives a number.
    /// Falls back to 160 / 260 / 520 when the reply does not parse.
    /// </summary>
    public static (double Min, double Middle, double Max) ColumnRailMetrics()
    {
        // A null reply becomes an empty string, which splits into one part and so takes the
        // fallback.
        var parts = (StratumNative.TakeString(StratumNative.ColumnRailMetricsPtr()) ?? "")
            .Split(',');
        // All three numbers must parse with invariant culture; a single bad part drops the whole
        // triple to 160 / 260 / 520 so bounds never mix sources.
        return parts.Length == 3
               && double.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var mn)
               && double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var mid)
               && double.TryParse(parts[2], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var mx)
            ? (mn, mid, mx)
            : (160d, 260d, 520d);
    }

    /// <summary>
    /// The Distribution detail strip's identical-everywhere height bounds and its middle
    /// metric, so the strip grows as detail rows wrap. Falls back to 120 / 280 / 620 when the
    /// reply does not parse.
    /// </summary>
    public static (double Min, double Row, double Max) ColumnRailDetailMetrics()
    {
        // Same all-or-nothing rule as the rail metrics: one unparsable part gives 120 / 280 / 620.
        var parts = (StratumNative.TakeString(StratumNative.ColumnRailDetailMetricsPtr()) ?? "")
            .Split(',');
        // Exactly three parts are required; a fourth part also forces the fallback.
        return parts.Length == 3
               && double.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var mn)
               && double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var row)
               && double.TryParse(parts[2], System.Globalization.NumberStyles.Float,
                   System.Globalization.CultureInfo.InvariantCulture, out var mx)
            ? (mn, row, mx)
            : (120d, 280d, 620d);
    }

    /// <summary>
    /// Clamps the detail strip's height against the room <paramref name="available"/> in the pane.
    /// <paramref name="roomWithWholeList"/> (default 0) is the room the OTHER columns need in full;
    /// <paramref name="content"/> (default 0) is the strip's natural height, measured by the native
    /// host before the clamp applies.
    /// </summary>
    public static double ClampColumnRailDetailHeight(double height, double available,
        double roomWithWholeList = 0d, double content = 0d)
        => StratumNative.ClampColumnRailDetailHeight(height, available, roomWithWholeList, content);

    /// <summary>
    /// The navigator's per-column width overlay (workflow_navigator_column_widths) — the rail and
    /// column list prefer these over the shared rail width, so a width set with the detail strip
    /// closed is exactly the width it has when reopened, no other column reshaped.
    /// </summary>
    public System.Collections.Generic.IReadOnlyDictionary<string, double> NavigatorColumnWidths()
    {
        // Empty reply or decode failure gives an empty, writable dictionary, so callers fall back
        // to the shared rail width for every column.
        var raw = StratumNative.TakeString(StratumNative.NavigatorColumnWidthsPtr(_handle));
        if (string.IsNullOrEmpty(raw)) return new System.Collections.Generic.Dictionary<string, double>();
        try
        {
            return JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, double>>(raw,
                    JsonOpts)
                ?? new System.Collections.Generic.Dictionary<string, double>();
        }
        catch { return new System.Collections.Generic.Dictionary<string, double>(); }
    }

    /// <summary>
    /// One entry of that overlay (workflow_navigator_column_width_set) — both widths persisted
    /// with the workspace. NavigatorDescriptorWidthKey names the measurement-scale entry.
    /// </summary>
    public void SetNavigatorColumnWidth(string key, double width)
        => StratumNative.SetNavigatorColumnWidth(_handle, key, width);

    /// <summary>
    /// The overlay key for a measurement-scale descriptor's rail column
    /// (<c>navigator_descriptor_width_key</c> in Rust) — separated from the shared column-width
    /// overlay so a unit's detail width survives switching columns.
    /// </summary>
    public static string NavigatorDescriptorWidthKey(string name)
        => StratumNative.TakeString(StratumNative.NavigatorDescriptorWidthKeyPtr(name)) ?? name;

    /// <summary>Every organisation field as JSON in canonical key order
    /// (<c>workflow_get_organize_json</c>) — the sort undo's on-disk body, the same wire
    /// shape the Tauri shell returns.</summary>
    public string GetOrganizeJson() => StratumNative.TakeString(StratumNative.GetOrganizePtr(_handle)) ?? "{}";

    /// <summary>Applies a model-complete organisation JSON wholesale, clearing the locked
    /// display order (<c>workflow_set_organize</c>) — the sort undo's apply, symmetric with
    /// the capture so a round trip restores molten and locked order exactly.</summary>
    public bool SetOrganize(string json) => StratumNative.SetOrganize(_handle, json) != 0;

    /// <summary>
    /// How many rows pass the filter/Data-Organizer pipeline, before rank windowing (<c>filtered_row_count</c>).
    /// </summary>
    public long FilteredRowCount() => StratumNative.FilteredRowCount(_handle);

    /// <summary>
    /// One cell of the same retrieved display row the Rust-owned transformations use
    /// (<c>filtered_cell</c>).
    /// </summary>
    public string FilteredCell(long displayRow, int col)
        => StratumNative.TakeString(StratumNative.FilteredCellPtr(_handle, displayRow, col)) ?? "";

    /// <summary>The original row of retrieved grid row <paramref name="displayRow"/> —
    /// the loud-error sentinel when none exists (the same surfacing the text twins use),
    /// where an empty-vs-zero blank cell is not discoverable.</summary>
    public long GridAbsoluteRow(long displayRow)
        => StratumNative.GridAbsoluteRow(_handle, displayRow);

    /// <summary>The retrieved grid row of original row <paramref name="absoluteRow"/>,
    /// or -1 when no such row exists.</summary>
    public long GridDisplayRow(long absoluteRow)
        => StratumNative.GridDisplayRow(_handle, absoluteRow);

    /// <summary>True when the given original row is filtered OUT (failed the filter /
    /// Data Organizer pipeline) — the unfiltered grid surfaces this as a dimmed row.</summary>
    public bool IsRowFilteredOut(long absoluteRow)
        => StratumNative.RowFilteredOut(_handle, absoluteRow) != 0;

    /// <summary>
    /// Stage 5a: shared export/copy filename helper. Returns the file NAME (no path), including its
    /// extension, where one applies — Text & Clip appends ".txt", Save RTF ".rtf", Save PNG ".png";
    /// the workspace image and the legacy table copies carry theirs over the wire too.
    /// The whole per-analysis element list and per-chart extras suffix chain live data-side now
    /// (Stratum::<c>export_filename</c>):
    ///   suffix "" → "<Cartouche> <AnalysisID>N"
    ///     e.g. IndependentTTest → "Independent Samples t-Test 1", Correlation → "Correlation 1"
    ///     (collapse rule independent of which element materialized first; Stratum-fxa.17)
    ///   companion k>0 (or any suffix) → "… <suffix>" (e.g. "Cartouche 2",
    ///   "<AnalysisID> Normality", "<AnalysisID> Scatter", "<AnalysisID> 2 Scatter")
    ///
    /// k = 0 lists the element verbatim and nothing else; k>0, a suffix "" (the co-output
    /// designation), and last_chart (the chart export's suffix-0 name) are export-only extras
    /// surviving here as wire specs, until the unified export grammar is ported and the
    /// extras ride the <c>analysis_appendix</c> appendix pipeline as named slots like any other.
    /// </summary>
    public string ExportFileName(string analysisId, int companion = 0)
    {
        // An empty analysis id skips the native per-analysis lookup entirely. A null id would
        // throw on Length here.
        string raw = analysisId.Length > 0
            ? StratumNative.TakeString(StratumNative.AnalysisExportFileNamePtr(_handle, analysisId, companion))
            : null;
        // Empty or unknown analysis id: fall back to the dataset-level name.
        raw ??= ExportFileNameWithSuffix("");
        // The returned name is never null.
        return raw;
    }

    /// <summary>
    /// The stem plus a caller-chosen family extension — the table-layout image export's "_Table"
    /// chart form (Stratum-vm7 item 2, <c>stratum_app_export_table_image</c>), and
    /// <see cref="ExportFileName(string, int)"/>'s fallback with an empty suffix.
    /// </summary>
    public string ExportFileNameWithSuffix(string suffix)
        => StratumNative.TakeString(StratumNative.DatasetExportFileNamePtr(_handle, suffix)) ?? "Stratum";

    /// <summary>
    /// Stage 5a: per-analysis export chrome reads/writes (workspace-owned), keyed on the canonical
    /// instanceId from <see cref="ExportFileName(string, int)"/> (e.g. "Correlation 2"). Returns the
    /// canonical ExportChrome JSON object
    /// (<source/analysis/custom/note1/note2/includeChart/sheetName/exportFileName>) as raw
    /// text; the empty dataset-level source name is never stored, an empty analysis title
    /// reverts to untitled, a blank exportFileName reverts to the generated filename;
    /// includeChart omits when true, both notes clamped to 250 chars.
    /// </summary>
    public string GetExportChromeJson(string analysisId)
        => StratumNative.TakeString(StratumNative.GetExportChromePtr(_handle, analysisId)) ?? "{}";

    /// <summary>Writes the canonical ExportChrome JSON (see <see cref="GetExportChromeJson"/>);
    /// empty analysisId or json returns false.</summary>
    public bool SetExportChrome(string analysisId, string json)
        => StratumNative.SetExportChrome(_handle, analysisId, json) != 0;

    /// <summary>
    /// The persisted chrome with the named defaults Rust computed from the live handle
    /// (workspace title per <c>default_workspace_title</c>; page 1/N composition) applied
    /// over empty things — what the wire export consumes. <paramref name="analysisId"/>
    /// order: active analysis when empty, else MRU. Empty when no interpretation exists.
    /// </summary>
    public string ResolvedChromeJson(string analysisId, int page, int totalPages)
        => StratumNative.TakeString(StratumNative.ResolvedChromePtr(_handle, analysisId, page, totalPages)) ?? "{}";

    /// <summary>
    /// Stage 5b: per-column distinct-value strings for the Recode editor's mapping sheet
    /// (<c>workflow_column_distinct_values_json</c>) — missing cells skipped, so only the
    /// block semantics (core compat.rs) decide whether 0 counts. Bounded (2000) to keep the
    /// many-distinct column cost-hidden.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ColumnDistinctValues(int col)
    {
        // Empty reply or decode failure gives an empty list, leaving the Recode sheet with no rows
        // to map.
        var raw = StratumNative.TakeString(StratumNative.ColumnDistinctValuesPtr(_handle, col));
        if (string.IsNullOrEmpty(raw)) return Array.Empty<string>();
        try { return JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(raw, JsonOpts)
                   ?? new System.Collections.Generic.List<string>(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// A column's measured CONTENT width survey (<c>workflow_column_width_samples_json</c>):
    /// the aligned segment texts, missing cells skipped and long text bounded to 64
    /// characters with "…" — layout math only, never a cell's measured value. The model
    /// sizes columns bounded by its viewport budget and owns the Auto label; the control
    /// adopts the resolved NUMBER — the value-owns-number rule holds for dimensions.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ColumnWidthSamples(int col)
    {
        // Samples are layout text only; an empty list means the model sizes the column from
        // nothing but its header.
        var raw = StratumNative.TakeString(StratumNative.ColumnWidthSamplesPtr(_handle, col));
        if (string.IsNullOrEmpty(raw)) return Array.Empty<string>();
        try { return JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(raw, JsonOpts)
                   ?? new System.Collections.Generic.List<string>(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// The HEADER's title width survey (<c>workflow_column_header_width_samples_json</c>):
    /// the state dialog content — title, storage type, level, order, values, missing,
    /// display format, variable label, declared column ID (each value can carry its own
    /// target/warning/filter detail lines too) — measured at what the header draws (bold
    /// 13px) and clamped per-entry to the grid's MinColumnWidth..MaxHeaderColumnWidth
    /// ceiling the header's OWN editor already lives under. The model's budget sizing is
    /// fed the model's per-character header measurer — never a cell-scale one; see the
    /// method doc in Rust for why the two scales may not mix.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<string> ColumnHeaderWidthSamples(int col)
    {
        // Empty reply or decode failure gives no header samples rather than throwing.
        var raw = StratumNative.TakeString(StratumNative.ColumnHeaderWidthSamplesPtr(_handle, col));
        if (string.IsNullOrEmpty(raw)) return Array.Empty<string>();
        try { return JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(raw, JsonOpts)
                   ?? new System.Collections.Generic.List<string>(); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// An unknown column or null reply reads as an empty label.
    /// </summary>
    public string ColumnTypeLabel(int col)
        => StratumNative.TakeString(StratumNative.ColumnTypeLabelPtr(_handle, col)) ?? "";

    /// <summary>
    /// The column's storage TYPE key and whether it is a user formula — the platform-neutral
    /// identity of the column type icon (<c>workflow_column_type_info_json</c>; every
    /// native client draws from a key table of its own against this one value).
    /// </summary>
    public (string Key, bool IsFormula) ColumnTypeInfo(int col)
    {
        // An empty reply gives an empty key with IsFormula false.
        var json = StratumNative.TakeString(StratumNative.ColumnTypeInfoPtr(_handle, col));
        if (string.IsNullOrEmpty(json)) return ("", false);
        // A malformed reply is not caught here and throws from Deserialize.
        var dto = JsonSerializer.Deserialize<ColumnTypeInfoDto>(json, JsonOpts);
        // A reply decoding to JSON null is treated the same as an empty reply.
        return dto == null ? ("", false) : (dto.key, dto.isFormula);
    }

    /// <summary>
    /// Stage 5b: one column's declared measurement level, read LIVE for the wire
    /// (<c>column_level_info_t.rule</c> header strings:
    /// nominal/ordinal/interval/ratio/date/boolean/text/identifier). Resolves the column by NAME
    /// through the row-source seam (rows match by basename), mirroring AddColumn's name-suggestion
    /// convention; returns null when the column is unknown.
    /// </summary>
    public string ColumnLevelKey(string name)
    {
        // Matching is ordinal and exact, and the first of any duplicate names wins; ColumnNames is
        // copied to an array on every call, so this is linear in the column count.
        var i = System.Array.IndexOf(ColumnNames.ToArray(), name);
        return i < 0 ? null : ColumnMeasurementLevel(i);
    }

    /// <summary>
    /// Stage 5b: the column's ACTIVATED dataset-marker keys for the wire — the native clients
    /// read marker-gated subjects off the reading contract's column-meta `markers` array,
    /// reconciled with the LIVE marker-activation state
    /// (`column_dataset_marker_ids_active` in Rust). Empty when the column is unknown or
    /// carries no active markers.
    /// </summary>
    public System.Collections.Generic.IEnumerable<string> ColumnMarkerKeys(string name)
    {
        // The cast only widens ColumnMarkers' list to the shared return type; an unknown name
        // gives an empty sequence, never null.
        var i = System.Array.IndexOf(ColumnNames.ToArray(), name);
        return i < 0 ? System.Array.Empty<string>() : (IReadOnlyList<string>)ColumnMarkers(i);
    }

    /// <summary>
    /// Stage 5b: THE core's type-conversion path for declared structural facts
    /// (<c>apply_column_type_by_name</c> → <c>convert_column_with_tokens</c>, which sets
    /// <c>typed_conversion_present</c> + <c>storage_type_declared</c> and re-runs
    /// <c>fit_and_plan_identifier_spelling</c>) — hint C17's prescribed core facility,
    /// so the conversion report's IdentifierColumn rows can EXECUTE instead of being refused
    /// later by the engine gate. Implicit formula outputs convert by clone exactly like
    /// manual columns. Every failure reports false.
    /// </summary>
    public bool ConvertColumnType(int col, string typeKey)
        => StratumNative.ConvertColumnType(_handle, col, typeKey) != 0;

    /// <summary>
    /// Type the NEW column a formula leaves behind (either storage key: "boolean",
    /// "identifier") — the formula row's Store choice, applied to exactly what the
    /// formula added (a rejected re-evaluate leaves the prior column in force, so the
    /// choice and the stored column never desync). Rule-checked like every pick.
    /// </summary>
    public bool SetFormulaOutput(int col, string typeKey)
        => StratumNative.SetFormulaOutput(_handle, col, typeKey) != 0;

    /// <summary>
    /// Whether the column reads as HELD KEYS — the real IdentifierColumn plus the
    /// ostensibly-numeric key statuses of hint C4 (<c>column_is_identifier_c</c> in Rust).
    /// Rules that need to know a column is a column READ (not merely text search)
    /// guard on this instead of re-deriving identifier-ness: spreadsheet-name
    /// columns carry text-search MARKERS only and never read as identifiers (hint C15);
    /// the substantive identifier columns read as identifiers (hint C14).
    /// </summary>
    public bool ColumnIsIdentifier(int col)
        => col >= 0 && col < ColumnCount && ColumnIdentifiers[col];

    /// <summary>
    /// The column's HEADER label for READING display — Tier 3 of the reading contract:
    /// a spreadsheet-name column's listing is rows of
    /// "<c>&lt;sheet stem&gt;</c>, <c>&lt;cell-name cluster&gt;</c>" (hint C15 — the
    /// per-row cluster is variable; "CartoucheName" is the settled readable form);
    /// every other column labels as itself. The cluster reads as the spelled source cell
    /// address (<c>A5</c> or <c>$D$3</c> per the file's style) — never the binary
    /// <c>(row, col)</c> index pair of the retired tuple encoding, and ONLY that
    /// binary is absent from readouts.
    ///
    /// WHY a column's label is representative — every row of a spreadsheet-name
    /// column shares one format, which is the whole premise of this consolidation:
    /// <c>$D$3</c> (NOT value_labels — hint C16 forbids that route for reading; the
    /// cluster is the native display form, never a Columns-sheet recode).
    /// </summary>
    public string ColumnLabel(int col)
    {
        // Out-of-range columns read back as their 1-based position, so column -1 labels as "0" and
        // column 5 of a four-column set labels as "6", rather than throwing.
        if (col < 0 || col >= ColumnCount) return (col + 1).ToString();
        return ColumnLabels[col];
    }

    /// <summary>
    /// Whether the name can be taken FOR ADDING (<c>column_name_available</c> c_api calls
    /// <c>Dataset::column_name_available</c> in Rust). The one sanitizer is the core's
    /// <c>validate_new_column_name</c>, which SPLITS a structurally dirty name
    /// into its value and the sanitizer's CANONICAL wording (invariants #2/#10) and
    /// refuses it verbatim when not simply sanitizable — BLANK INCLUDED: there is no
    /// native blank rule (the phantom-blanks hint, retired — it forbade the
    /// valid blank and legalized a invalid form the core itself refuses). Every native
    /// check that would let a name through to <see cref="AddColumn"/> asks this, so the
    /// add button, the live preview, and the word under it are one arithmetic —
    /// writing the dirty name is REFUSED, and the hint shows what would be refused.
    /// </summary>
    public bool ColumnNameAvailable(string name)
        => StratumNative.ColumnNameAvailable(_handle, name) != 0;

    /// <summary>
    /// The Columns menu's collision-proof item name
    /// (<c>workflow_unique_column_name</c> in Rust), whose single-name rule is the one
    /// <c>dataset_has_column_named</c> the frame resync already uses. Never empty or padded.
    /// </summary>
    public string UniqueColumnName(string baseName)
        => StratumNative.TakeString(StratumNative.UniqueColumnNamePtr(_handle, baseName)) ?? baseName;

    /// <summary>
    /// Stage 5c: the eleven-family formula function library, read LIVE off the Rust ops
    /// catalog (<c>formula_function_catalog_json</c> — the tokenizer set itself,
    /// no generated data), merged with each signature's date-match flags. Empty on a
    /// decode failure (the editor then has no function tiles rather than a stale set).
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<StratumWin.Native.FormulaFunctionEntry>
        FormulaFunctionCatalog()
    {
        // The catalogue is read on every call with no caching.
        var raw = StratumNative.TakeString(StratumNative.FormulaFunctionCatalogPtr());
        // Empty reply or decode failure gives no function tiles rather than a stale set.
        if (string.IsNullOrEmpty(raw)) return Array.Empty<StratumWin.Native.FormulaFunctionEntry>();
        try
        {
            return JsonSerializer.Deserialize<System.Collections.Generic.List<
                StratumWin.Native.FormulaFunctionEntry>>(raw, JsonOpts)
                ?? new System.Collections.Generic.List<StratumWin.Native.FormulaFunctionEntry>();
        }
        catch { return Array.Empty<StratumWin.Native.FormulaFunctionEntry>(); }
    }

    /// <summary>
    /// The six polynomial basis families (<c>polynomial_bases_json</c>) — the basis popup's
    /// rows, in the contract's own order (monomial default) — empty on a decode failure, so a
    /// stale build shows no basis row rather than a wrong one.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<StratumWin.Native.PolynomialBasisOption>
        PolynomialBases()
    {
        // Empty reply or decode failure gives no basis rows.
        var raw = StratumNative.TakeString(StratumNative.PolynomialBasesPtr());
        if (string.IsNullOrEmpty(raw)) return Array.Empty<StratumWin.Native.PolynomialBasisOption>();
        try
        {
            return JsonSerializer.Deserialize<System.Collections.Generic.List<
                StratumWin.Native.PolynomialBasisOption>>(raw, JsonOpts)
                ?? new System.Collections.Generic.List<StratumWin.Native.PolynomialBasisOption>();
        }
        catch { return Array.Empty<StratumWin.Native.PolynomialBasisOption>(); }
    }

    /// <summary>
    /// The multi-regressor polynomial-degree popup range
    /// (<c>polynomial_degree_min/_max</c>) — (1, 10) on the same stale-build fallback the
    /// clients carry.
    /// </summary>
    public (int Min, int Max) PolynomialDegreeRange()
    {
        // The native call fills both bounds through out parameters.
        StratumNative.PolynomialDegreeRange(out var lo, out var hi);
        // A lower bound under 1 or an inverted range falls back to (1, 10); a range such as (2, 6)
        // passes through unchanged.
        return (lo < 1 || hi < lo) ? (1, 10) : (lo, hi);
    }

    /// <summary>
    /// Stage 5c: the Add Column formula row's debounced preview — tokenizes/parses/evaluates the 2000-row
    /// prefix through <c>Dataset::preview_analysis_expr_zero_id_aware</c> (<c>0</c>-valued
    /// identifier columns survive the owner's spelling filter instead of being retable-excluded; the
    /// formula-editor sheets can pose <c>age &lt; 50</c> over a identifier AGE column —
    /// hint C18). Returns Error for a tokenizer/parser rejection or an evaluation failure,
    /// MeanSd for a numeric result column, CategoryCount for a string one.
    /// </summary>
    public StratumWin.Native.FormulaPreviewResult FormulaPreview(string expr)
    {
        // Empty reply gives a default result with no error and no stats.
        var raw = StratumNative.TakeString(StratumNative.FormulaPreviewPtr(_handle, expr));
        if (string.IsNullOrEmpty(raw)) return new StratumWin.Native.FormulaPreviewResult();
        try
        {
            var parsed = JsonSerializer.Deserialize<StratumWin.Native.FormulaPreviewResult>(raw, JsonOpts)
                ?? new StratumWin.Native.FormulaPreviewResult();
            // As in LabelFormulaPreview, the error text is localized from the raw reply before
            // returning.
            parsed.Error = LocalizedOpError(raw, parsed.Error);
            return parsed;
        }
        catch { return new StratumWin.Native.FormulaPreviewResult(); }
    }

    /// <summary>
    /// Stage 5c: a committed add (<c>stratum_dataset_add_column</c> — the unified value the
    /// native Add Column controls and the alias queue consume;
    /// <c>Stratum::add_column_from_spec_json</c>).
    /// Name/Type take the casefold-unique <c>query name(s)</c> suggestion (blank Values+Name falls
    /// back to the first suggestion before this is even called); Values empty stamps every row blank;
    /// Expr takes <b>plain operand names</b> (<paramref name="expr"/>), NEVER the rich
    /// <c>display name(descriptor: marker)</c> chart chips — a chip is a UI affordance that resolves
    /// back to its plain column or unit id before a real analysis statement materializes, and the
    /// copy-protection/materialize pipeline (`display_errors.rs:176`, `categories_c`) operates on
    /// that resolved name, never the raw chip token; a macro formula keeps its explicit
    /// <c>fill(&lt;expr&gt;)</c> wrapper. Blank Expr stamps the default blank formula.
    /// <paramref name="asIdentifier"/> is the Identifiers affordance — an IdentifierColumn's SKIP rule
    /// (<c>column_has_skip_rule</c>) plants a 0 identifier for every row on top of the named type.
    /// Returns whether exactly one column was added (AddColumn+Undo, cadence, toggles, dirty,
    /// recalc dispatch) and an empty message, or the refused commit's own message.
    /// </summary>
    public (bool Ok, string Message) AddColumn(string name, string typeKey, string expr,
        bool asIdentifier)
    {
        // The identifier flag crosses as 1 or 0.
        var raw = StratumNative.TakeString(
            StratumNative.AddColumnPtr(_handle, name, typeKey, expr, asIdentifier ? 1 : 0));
        // An empty reply is reported as a failed add with a fixed message, so the caller always
        // gets text to show.
        if (string.IsNullOrEmpty(raw)) return (false, "Add Column failed.");
        try
        {
            var parsed = JsonSerializer.Deserialize<StratumWin.Native.AddColumnResult>(raw, JsonOpts)
                ?? new StratumWin.Native.AddColumnResult();
            // The message is the localized error, or empty when the add succeeded.
            return (parsed.Ok, LocalizedOpError(raw, parsed.Error));
        }
        catch { return (false, "Add Column failed."); }
    }

    /// <summary>
    /// A zero handle yields null rather than a Dataset wrapping nothing; callers must check for
    /// null.
    /// </summary>
    internal static Dataset FromWorkflowHandle(IntPtr handle)
        => handle == IntPtr.Zero ? null : new Dataset(handle);
}
