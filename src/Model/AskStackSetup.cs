using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Model;

/// <summary>The setup a stack bar declares — `{"stack": {...}}` — the SAME three-bool shape Rust's
/// `stat::StackSetup` serializes with serde `rename_all = camelCase`. Kept here, beside `AskCard`,
/// because the bridge's `StepCards` callback reads only `engine_json` (`/// <summary>Just the
/// engine's own (command, setup) recipe.`) — the execution recipe is the setup, NEVER the reading,
/// and the Ask button sends the recipe. See `docs/learning/task-463-host-card-execution-recipe.md`.</summary>
public sealed class AskStackSetup
{
    /// <summary>
    /// Both names are nullable because the stack body may omit either; an absent name stays null
    /// rather than becoming an empty string.
    /// </summary>
    [JsonPropertyName("valueName")] public string? ValueName { get; set; }
    [JsonPropertyName("descriptorName")] public string? DescriptorName { get; set; }
    /// <summary>
    /// Missing bool keys read as false, so an omitted flag is indistinguishable from an explicit
    /// false.
    /// </summary>
    [JsonPropertyName("eliminateMissing")] public bool EliminateMissing { get; set; }
    [JsonPropertyName("dropOthers")] public bool DropOthers { get; set; }

    /// <summary>Null when `json` is absent or isn't a stack body — a step that declares no stack
    /// is the common case and `StepCards` omits the key rather than sending `{}`.</summary>
    public static AskStackSetup? Parse(string? json)
    {
        // An empty string is treated like an absent key, so a step that declares no stack costs no
        // parse attempt and yields null.
        if (string.IsNullOrEmpty(json)) return null;
        try
        {
            // The JSON property names must match the camelCase keys exactly; System.Text.Json
            // matches names case-sensitively by default, so a key in another case leaves its
            // property at its default.
            return JsonSerializer.Deserialize<AskStackSetup>(json);
        }
        catch (JsonException)
        {
            // A malformed body degrades to "no stack" rather than throwing, so one bad step cannot
            // break reading the whole card list.
            return null;
        }
    }
}

/// <summary>The setup a derive bar declares — `{"derive": {...}}` — the SAME shape Rust's
/// `stat::DeriveSetup` serializes with serde `rename_all = camelCase`. The expression verbatim is
/// what runs, and its own grouping is what draws the bar — the reading never describes it.</summary>
public sealed class AskDeriveSetup
{
    /// <summary>
    /// Name and Expression default to empty strings, so a derive body missing either key still
    /// deserializes; readers must treat "" as absent.
    /// </summary>
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("expression")] public string Expression { get; set; } = "";
    /// <summary>
    /// Then is nullable: a derive with no follow-on step leaves it null.
    /// </summary>
    [JsonPropertyName("then")] public string? Then { get; set; }
}

/// <summary>One write level's explanation, from the engine's shared order — the leveled table opens one column here, one
/// against one row, because the order is a count of variables: one is the letter, many take two. The string says the kind
/// itself; what it orders follows from `kind` (`AskReading::level_subject` / describeTable, which writes "which is above
/// the other element"), so the host has no words that parse `column` back out of a sentence.</summary>
public sealed class AskLevelOrder
{
    [JsonPropertyName("kind")] public string Kind { get; set; } = "";
    [JsonPropertyName("column")] public string Column { get; set; } = "";
    /// <summary>
    /// Order carries no JsonPropertyName, so under default options it binds only to a key spelled
    /// exactly "Order"; a camelCase "order" key leaves the list empty.
    /// </summary>
    public List<string> Order { get; set; } = new();
}

/// <summary>`{"locked":{"mode":"required"|"toggle","generalizedRegression":bool,"ancova":bool}}` —
/// whether the command can name a model this data-table construct doesn't support, and what the
/// engine resolved the model to. Rust's `CardLock`, camelCase fields.</summary>
public sealed class AskCardLock
{
    /// <summary>
    /// Mode is kept as a raw string ("required" or "toggle" per the wire shape) instead of an enum,
    /// so an unrecognised mode deserializes rather than failing the whole card.
    /// </summary>
    [JsonPropertyName("mode")] public string Mode { get; set; } = "";
    [JsonPropertyName("generalizedRegression")] public bool GeneralizedRegression { get; set; }
    [JsonPropertyName("ancova")] public bool Ancova { get; set; }
}

/// <summary>The card's explanation, one component row per line. A component that contributed
/// nothing is redacted, never printed as zero: `Lead` marks the row without a number — a
/// conventional formula never showed one where a Bartlett one does, so the flag is what draws the
/// blank leading cell instead of a guessed 0.</summary>
public sealed class AskExplanationLine
{
    [JsonPropertyName("text")] public string Text { get; set; } = "";
    /// <summary>
    /// Lead defaults to false when absent, so an older line without the key draws as an ordinary
    /// numbered row.
    /// </summary>
    [JsonPropertyName("lead")] public bool Lead { get; set; }
}

/// <summary>The doable card the engine returns per step (Rust's package_dataset::AskCard, wire = engineJson).</summary>
public sealed class AskCard
{
    /// <summary>What kind of card this is — "analysis", "leveled_table", "unleveled_table", or
    /// "method" — the host's whole alternative-card signal. A card that isn't "analysis" carries
    /// none of the run-field or finding keys below, so this is the one field the host always reads
    /// to decide what the card DOES.</summary>
    [JsonPropertyName("kind")] public string Kind { get; set; } = "";

    /// <summary>The analyze-panel menu path to fill the form for this card's step (Rust's
    /// `AskCard::menu_path`). Rides every card — reading, alternative, proof, method — because the
    /// body the host runs is the one the engine's flow mapping resolved (`stat::table_for` reads
    /// the exact shape), not the body a command line classifies. Null when the map lacks the pair
    /// or no step is doable here — nothing to act on, which the host already handles as "reading
    /// only."</summary>
    [JsonPropertyName("menuPath")] public string? MenuPath { get; set; }

    /// <summary>
    /// These optional fields stay null on any card whose kind is not "analysis"; readers must
    /// null-check them rather than assume a run body.
    /// </summary>
    [JsonPropertyName("analysis")] public string? Analysis { get; set; }
    [JsonPropertyName("chart")] public string? Chart { get; set; }
    [JsonPropertyName("lead")] public string? Lead { get; set; }
    [JsonPropertyName("page")] public string? Page { get; set; }

    [JsonPropertyName("step")] public string? Step { get; set; }
    [JsonPropertyName("dataCommand")] public string? DataCommand { get; set; }
    [JsonPropertyName("section")] public string? Section { get; set; }
    [JsonPropertyName("title")] public string? Title { get; set; }
    [JsonPropertyName("intent")] public string? Intent { get; set; }
    [JsonPropertyName("outcome")] public string? Outcome { get; set; }
    [JsonPropertyName("measures")] public List<string>? Measures { get; set; }
    /// <summary>
    /// Asked is held as a raw JsonElement because its body's shape differs per card; a nullable
    /// struct keeps "key absent" (null) apart from an explicit JSON null.
    /// </summary>
    [JsonPropertyName("asked")] public JsonElement? Asked { get; set; }

    /// <summary>Whether the body `Asked` encodes is the reading's OWN recommendation, or the read's
    /// honest alternative to what the claim would have asked — the "proof" card's two cases. Read
    /// from the column name that nests the object (`recommendation` vs `alternative`), never
    /// inferred from the body's own shape — its own comment shows a degenerate parametric
    /// alternative reading-indistinguishable from the Levene recommendation. Serde only renames
    /// `kind`, so this key arrives verbatim (`AskCard::fork`).</summary>
    [JsonPropertyName("fork")] public string? Fork { get; set; }

    /// <summary>The reading's own sentence explaining this card — the prose the proof card names in
    /// full rather than a code and a judgement, and every triggered card's visible reason
    /// (`AskCard::follow_up`). Echoed for the "Show this" line on the card surfaces that keep one.
    /// Redaction (`BatchReview::redact`) drops it exactly when it drops the reading's own claim —
    /// a "method" or "distributional_shape" follow-up never carries what it's "compatible with".</summary>
    [JsonPropertyName("followUp")] public string? FollowUp { get; set; }

    /// <summary>Whether this card's own run BUILDS — the engine's `Option<bool>` proof of that (§126),
    /// never a reader's guess. Null on a card that breaks nothing (and every pre-126.2 artifact):
    /// the surface's Run or Table button and its paste command then stand exactly as they always
    /// have, since nothing here has been proven either way. False is the proven case a reading is
    /// withheld over and a button is refused over (on Generalized Regression and Ancova — every
    /// variant the reading drew its predictors from is stripped, so the one built on the rest is
    /// the claim's own data under a different test). The controls card doesn't break — its engine
    /// rewrites its claim's &lt;- target to .stratum_controls_target — so this stays null there and
    /// keeps its Table button; what changes is that the card no longer RUNS under a fixed `RUN <id>`
    /// proof both run buttons share (`runKind`), since a controls command's proof is always some
    /// other statistic's, which its launch would reject for passing an id that does not belong. The
    /// ANCOVA leveled card uses the keyword proof `RUN ANCOVA ABOUT id LEVEL '...'` because its
    /// generated command cannot be logged by one statistic ID.</summary>
    [JsonPropertyName("builds")] public bool? Builds { get; set; }

    /// <summary>
    /// Nullable like Builds: null means "not proven either way", which is distinct from false.
    /// </summary>
    [JsonPropertyName("buildsOutright")] public bool? BuildsOutright { get; set; }

    /// <summary>Whether Generalized Regression is permitted to choose this card's command (checked,
    /// no hatch) or disabled (refused, with the hatch). Only a card whose body was built FROM the
    /// claim carries it — a validated reading or an honest alternative (§477); the proof, method,
    /// and `table` bodies build nothing to consent to, so Generalized Regression runs there exactly
    /// as it always has and they carry no such key at all. Both arms still carry the diagnostic, so
    /// its modeling stays controllable even where the command's is locked.</summary>
    [JsonPropertyName("locked")] public AskCardLock? Locked { get; set; }

    /// <summary>Manual predictors already shown above the command's response — the levels gated
    /// frame card stacks a fresh reading's variable on top of them (vestigial from the engine's
    /// combine-and-Levene seed; unread by any surface). Null on every card that was never stacked.</summary>
    [JsonPropertyName("existing")] public List<string>? Existing { get; set; }

    /// <summary>The split this card's command must name (a derive bar's group marker) — the
    /// claim's own split or the run's innermost generated one. Null on a card that never split.</summary>
    [JsonPropertyName("split")] public string? Split { get; set; }

    /// <summary>
    /// Null on every card without a second factor.
    /// </summary>
    [JsonPropertyName("secondFactor")] public string? SecondFactor { get; set; }

    /// <summary>Which two of the experiment's groups a set-effect table compares — "From the first
    /// to the others". Null on every card but a category-composition one.</summary>
    [JsonPropertyName("partner")] public string? Partner { get; set; }

    /// <summary>The card's explanation — the one place the host learns what the command being
    /// handed over contributes, because the engine already knows. Items by component: a component
    /// that produced no number arrives with `lead` set and no text, which is his "The first
    /// component is ();" — drawn as preceding-lambda rules — and a w = 1 item is redacted rather
    /// than printed as 0 ("focused comparisons do not use variance-test weights"). Absent on the
    /// proof and method cards, and — the decoder reads a closed object — on every build that
    /// predates the field, so a reading degrades to its existing look there rather than failing.</summary>
    [JsonPropertyName("explanation")] public List<AskExplanationLine>? Explanation { get; set; }

    /// <summary>The stack bar's setup; null where the step declares no stack.</summary>
    [JsonPropertyName("stack")] public AskStackSetup? Stack { get; set; }

    /// <summary>The derive bar's setup; null where the step derives nothing.</summary>
    [JsonPropertyName("derive")] public AskDeriveSetup? Derive { get; set; }

    /// <summary>The level order a leveled table follows; null on every other card.</summary>
    [JsonPropertyName("levelOrder")] public AskLevelOrder? LevelOrder { get; set; }

    /// <summary>A per-level column-width tiling, already expanded to an AXIS-ROW COUNT — the PAIRS
    /// VARIANCES fan and a nested strata tiling (SUM N). `row` is the statistic's axis key over the
    /// result's own rows in order; `width` is that one axis point's own iteration count.</summary>
    [JsonPropertyName("tableRows")] public JsonElement? TableRows { get; set; }

    /// <summary>The chooser seed this card names, for Guide Me to open on: its outcome, split, second
    /// factor, partner and measures, and its asked object (an asked body of another shape is none).</summary>
    public ChooserSeed ToSeed() => new()
    {
        Outcome = Outcome ?? "",
        Split = Split ?? "",
        SecondFactor = SecondFactor ?? "",
        Partner = Partner ?? "",
        Measures = Measures is null ? new List<string>() : new List<string>(Measures),
        AskedJson = Asked is { ValueKind: JsonValueKind.Object } asked ? asked.GetRawText() : "",
    };
}
