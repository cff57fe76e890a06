/*
 * Plain data classes with public get/set properties and defaults, shaped to carry workflow and
 * column-operation inputs and outputs. Every list or string property not typed as nullable starts
 * as an empty list, an empty string or a fixed default, so a freshly constructed object never
 * holds null there. Only InAGap, Id, Entries, BooleanStyle, Form and Ask can be null. Many result
 * classes pair a bool Ok with an Error string. The only method is ColumnFormatDto.Clone.
 */
namespace StratumWin.Native;
/// <summary>
/// State starts as "unfinished" and Error as empty, so a preview that was never filled in reads as
/// unfinished with no error rather than as null.
/// </summary>
public sealed class WorkflowRulePreviewDto { public List<string> Columns { get; set; } = []; public string State { get; set; } = "unfinished"; public string Error { get; set; } = ""; }
public sealed class WorkflowColumnVariableDto { public string Name { get; set; } = ""; public List<string> Columns { get; set; } = []; }
/// <summary>
/// Choices holds WorkflowInsertMenu nodes, which can nest through their own Entries. InAGap is the
/// only property here that may be null.
/// </summary>
public sealed class WorkflowPaletteKindDto { public string Kind { get; set; } = ""; public string TitleKey { get; set; } = ""; public string BlockKind { get; set; } = ""; public string? InAGap { get; set; } public List<WorkflowInsertMenu> Choices { get; set; } = []; }
/// <summary>
/// The type refers to itself through Entries, so a menu can nest to any depth. Id and Entries are
/// both nullable, so either may be missing on a given node.
/// </summary>
public sealed class WorkflowInsertMenu { public string Title { get; set; } = ""; public string? Id { get; set; } public List<WorkflowInsertMenu>? Entries { get; set; } }
public sealed class WorkflowInsertResult { public bool Ok { get; set; } public string Text { get; set; } = ""; public int Caret { get; set; } }
/// <summary>
/// The nested classes are named Card, File and Chart. Inside this class, a bare File means the
/// nested type, so System.IO.File must be fully qualified here.
/// </summary>
public sealed class WorkflowRunResult
{
    public sealed class Card { public string Mode { get; set; } = ""; public string Id { get; set; } = ""; }
    public sealed class File { public string Path { get; set; } = ""; public string Data { get; set; } = ""; }
    /// <summary>
    /// Carries a single Id and also a list Ids, each with its own default of empty.
    /// </summary>
    public sealed class Chart { public string Id { get; set; } = ""; public string Format { get; set; } = ""; public string Path { get; set; } = ""; public bool Opened { get; set; } public List<string> Ids { get; set; } = []; }
    public bool Ok { get; set; }
    public List<Card> Cards { get; set; } = [];
    public List<File> Files { get; set; } = [];
    public List<Chart> Charts { get; set; } = [];
    public bool TablesAdded { get; set; }
    public List<string> Log { get; set; } = [];
    public List<string> Exported { get; set; } = [];
    public List<string> Confirm { get; set; } = [];
    public string Error { get; set; } = "";
}
public sealed class WorkflowSaveResult { public bool Ok { get; set; } public string Error { get; set; } = ""; public string File { get; set; } = ""; public string Script { get; set; } = ""; }
public sealed class ColumnOpResult { public bool Ok { get; set; } public string Error { get; set; } = ""; }
public sealed class ColumnDescriptorEntry { public string Name { get; set; } = ""; public string Value { get; set; } = ""; }
public sealed class NavigatorColumnStats { public string Count { get; set; } = ""; public string Min { get; set; } = ""; public string Max { get; set; } = ""; public string Mean { get; set; } = ""; public string StdDev { get; set; } = ""; }
public sealed class LabelPreviewRow { public string Name { get; set; } = ""; public string Label { get; set; } = ""; }
public sealed class LabelPreviewResult { public List<LabelPreviewRow> Previews { get; set; } = []; public string Error { get; set; } = ""; }
/// <summary>
/// Scope, Col and Row are plain ints that default to 0, and both flags default to false.
/// </summary>
public sealed class FindReplaceRequest { public string Find { get; set; } = ""; public string Replace { get; set; } = ""; public bool CaseSensitive { get; set; } public bool UseRegex { get; set; } public int Scope { get; set; } public int Col { get; set; } public int Row { get; set; } }
public sealed class RescaleRequest { public List<int> Cols { get; set; } = []; public double Factor { get; set; } = 1.0; }
public sealed class AggregateCatalog { public List<AggStatGroup> Groups { get; set; } = []; public List<OutlierMethodEntry> OutlierMethods { get; set; } = []; }
public sealed class AggStatGroup { public string Label { get; set; } = ""; public List<AggStatEntry> Stats { get; set; } = []; }
public sealed class AggStatEntry { public string Key { get; set; } = ""; public string Label { get; set; } = ""; public bool PerRowTransform { get; set; } }
public sealed class OutlierMethodEntry { public string Key { get; set; } = ""; public string Label { get; set; } = ""; }
/// <summary>
/// Defaults are Statistic "Mean", RepeatDuplicates true, the listed outlier method string and
/// OutlierN 0. An untouched request therefore names a method but carries an N of zero.
/// </summary>
public sealed class AggregateRequest { public string Statistic { get; set; } = "Mean"; public string ParameterName { get; set; } = ""; public List<int> Measures { get; set; } = []; public List<int> Groups { get; set; } = []; public bool RepeatDuplicates { get; set; } = true; public string OutlierMethod { get; set; } = "Mean ± N·Std. Dev."; public double OutlierN { get; set; } }
/// <summary>
/// Defaults are SizeMode "percent" with Value 10, Seed 1 and Stratify -1. Because the seed is
/// fixed, two requests built with defaults carry the same Seed.
/// </summary>
public sealed class SampleRequest { public string SizeMode { get; set; } = "percent"; public double Value { get; set; } = 10; public ulong Seed { get; set; } = 1; public int Stratify { get; set; } = -1; }
public sealed class MergeOperation { public string Key { get; set; } = ""; public string Label { get; set; } = ""; public string Detail { get; set; } = ""; public bool IsUpdate { get; set; } public string Verb { get; set; } = "Join"; }
public sealed class MergeRequest { public string Operation { get; set; } = "Inner"; public string LeftKey { get; set; } = ""; public string RightKey { get; set; } = ""; public bool AddNewRows { get; set; } }
public sealed class SplitColumnsRequest { public List<int> Columns { get; set; } = []; public List<int> Pivots { get; set; } = []; public bool DeleteOriginals { get; set; } }
public sealed class StackColumnsRequest { public List<int> Columns { get; set; } = []; public string ValueName { get; set; } = "Value"; public string DescriptorName { get; set; } = "Parameter"; public bool EliminateMissing { get; set; } public bool DropOthers { get; set; } public string OutputName { get; set; } = ""; }
public sealed class ColumnFormatDto
{
    public string Style { get; set; } = "fixed";
    public int DecimalPlaces { get; set; } = 4;
    public bool UseGrouping { get; set; }
    public string DateFormat { get; set; } = "yyyy-MM-dd";
    /// <summary>
    /// When System.Text.Json writes this object, BooleanStyle is left out while it is null, so a
    /// default format serializes with no such key.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    public string? BooleanStyle { get; set; }
    /// <summary>
    /// MemberwiseClone gives a shallow copy. Every field is an int, bool or string, so the copy
    /// shares nothing mutable and changing one object leaves the other as it was.
    /// </summary>
    public ColumnFormatDto Clone() => (ColumnFormatDto)MemberwiseClone();
}
/// <summary>
/// Form and Ask may be null even when other fields are set. PartKinds is a list of lists, and
/// Context defaults to 0.
/// </summary>
public sealed class WorkflowRuleOpenDto { public bool Ok { get; set; } public string Error { get; set; } = ""; public WorkflowRuleFormDto? Form { get; set; } public ulong Context { get; set; } public List<string> Columns { get; set; } = []; public WorkflowAskFormDto? Ask { get; set; } public List<string> ColumnVariables { get; set; } = []; public List<List<string>> PartKinds { get; set; } = []; public List<string> ColumnKinds { get; set; } = []; public string Kind { get; set; } = ""; public string Name { get; set; } = ""; }
