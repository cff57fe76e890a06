using System.Text.Json;
using System.Text.Json.Serialization;

namespace StratumWin.Native;

/// <summary>A workflow script made, read or opened: its text and the file it came from.</summary>
public sealed class WorkflowScriptResult { public bool Ok { get; set; } public string Error { get; set; } = ""; public string Text { get; set; } = ""; public string Opened { get; set; } = ""; }

/// <summary>A check before a run: what it writes, what it asks to confirm, whether it runs code.</summary>
public sealed class WorkflowCheckResult { public bool Ok { get; set; } public string Error { get; set; } = ""; public List<string> Writes { get; set; } = []; public List<string> Confirm { get; set; } = []; public bool RunsCode { get; set; } }

/// <summary>A script as blocks and the variables they write.</summary>
public sealed class WorkflowBlocksDto { public bool Ok { get; set; } public string Error { get; set; } = ""; public List<WorkflowBlockDto> Blocks { get; set; } = []; public List<WorkflowVariableDto> Variables { get; set; } = []; }

/// <summary>One drawn block: its kind, title and detail, its path in the script, the variables it
/// reads or writes, and the lanes of blocks inside it (a loop's body, a condition's branches);
/// StemAbove joins it to the block before.</summary>
public sealed class WorkflowBlockDto { public string Kind { get; set; } = ""; public string Title { get; set; } = ""; public string Detail { get; set; } = ""; public List<int> Path { get; set; } = []; public List<string> Variables { get; set; } = []; public List<List<WorkflowBlockDto>> Lanes { get; set; } = []; public bool StemAbove { get; set; } }

/// <summary>One column variable on the blocks shelf.</summary>
public sealed class WorkflowVariableDto { public string Name { get; set; } = ""; }

/// <summary>An opened command setup: the setup and dataset handles (numbers), the analysis it makes and its mode.</summary>
public sealed class WorkflowCardSetupDto { public bool Ok { get; set; } public string Error { get; set; } = ""; public ulong Setup { get; set; } public ulong Dataset { get; set; } public string AnalysisId { get; set; } = ""; public string Mode { get; set; } = ""; public string Text { get; set; } = ""; }

/// <summary>An edit that rewrites the script text; Slots are the cards the edit added.</summary>
public sealed class WorkflowBlockEditDto { public bool Ok { get; set; } public string Error { get; set; } = ""; public string Text { get; set; } = ""; public List<WorkflowSlotDto> Slots { get; set; } = []; }

/// <summary>A card an edit added, with its suggested table name; nothing here reads its fields.</summary>
public sealed class WorkflowSlotDto { }

/// <summary>A question a workflow asks before it runs: a choice, a file, a folder or text.</summary>
public sealed class WorkflowInputDto { public string Prompt { get; set; } = ""; public List<string> Defaults { get; set; } = []; public string Value { get; set; } = ""; public List<string> Choices { get; set; } = []; }

/// <summary>
/// The rule dialog's form as the engine sends it; carried back unchanged, every field kept.
/// </summary>
public sealed class WorkflowRuleFormDto { [JsonExtensionData] public Dictionary<string, JsonElement> Fields { get; set; } = []; }

/// <summary>An Ask dialog's form as the engine sends it; carried back unchanged, every field kept.</summary>
public sealed class WorkflowAskFormDto { [JsonExtensionData] public Dictionary<string, JsonElement> Fields { get; set; } = []; }

/// <summary>The Results dialog's form as the engine sends it; carried back unchanged, every field kept.</summary>
public sealed class WorkflowResultsFormDto { [JsonExtensionData] public Dictionary<string, JsonElement> Fields { get; set; } = []; }

/// <summary>One card the Results dialog offers, as the engine sends it.</summary>
public sealed class WorkflowResultsCardDto { [JsonExtensionData] public Dictionary<string, JsonElement> Fields { get; set; } = []; }
