/*
 * Plain data classes describing workflow results, control, value and text card forms, plus the
 * context lists that go with each form. Every property has a public getter and setter, and each
 * has a default: lists start empty, strings start empty or hold a fixed word, and nested objects
 * are nullable. The three Open classes each pair an Ok flag and an Error string with an optional
 * form. Each also carries context: an object in two of them and a number in the value one.
 */
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// All eleven lists start empty, so a new instance has no null lists unless a caller assigns one.
/// </summary>
public sealed class WorkflowResultsContextDto
{
    public List<WorkflowResultsCardDto> Cards{ get; set; } = [];
    public List<string> Variables{ get; set; } = [];
    public List<string> TableColumns{ get; set; } = [];
    public List<WorkflowValueCardDto> ReportCards{ get; set; } = [];
    public List<WorkflowCardStepDto> CardSteps{ get; set; } = [];
    public List<string> TableSteps{ get; set; } = [];
    public List<string> Formats{ get; set; } = [];
    public List<string> Styles{ get; set; } = [];
    public List<string> StyleNames{ get; set; } = [];
    /// <summary>
    /// Each entry is itself a list of strings, and nothing in this class fixes how long those inner
    /// lists are.
    /// </summary>
    public List<List<string>> WriteAsks{ get; set; } = [];
    public List<List<string>> OpenReuses{ get; set; } = [];
}

public sealed class WorkflowCardStepDto
{
    public string Name{ get; set; } = "";
    public string Title{ get; set; } = "";
    public bool Chart{ get; set; }
    public bool Pca{ get; set; }
}

public sealed class WorkflowControlFormDto
{
    public string Kind{ get; set; } = "";
    public string Variable{ get; set; } = "";
    /// <summary>
    /// Over, FileExtension and Language default to set words rather than empty strings, so an
    /// untouched form carries "columns", "csv" and "r".
    /// </summary>
    public string Over{ get; set; } = "columns";
    public List<string> Columns{ get; set; } = [];
    public string Folder{ get; set; } = "";
    public string FileExtension{ get; set; } = "csv";
    public string LevelColumn{ get; set; } = "";
    public List<string> Values{ get; set; } = [];
    public bool SkipsFailures{ get; set; }
    public string Condition{ get; set; } = "";
    public string Name{ get; set; } = "";
    public List<string> Parameters{ get; set; } = [];
    public List<string> Arguments{ get; set; } = [];
    public string Language{ get; set; } = "r";
    public string Code{ get; set; } = "";
    public List<string> Inputs{ get; set; } = [];
    public List<string> Outputs{ get; set; } = [];
}

public sealed class WorkflowControlContextDto
{
    public List<string> Variables{ get; set; } = [];
    public List<string> Columns{ get; set; } = [];
    public List<Function> Functions{ get; set; } = [];
    /// <summary>
    /// Pairs a function name with its parameter names, both empty by default.
    /// </summary>
    public sealed class Function
    {
        public string Name{ get; set; } = "";
        public List<string> Parameters{ get; set; } = [];
    }
}

/// <summary>
/// Form and Context start null, so readers must check for null even when Ok is true.
/// </summary>
public sealed class WorkflowControlOpenDto
{
    public bool Ok{ get; set; }
    public string Error{ get; set; } = "";
    public WorkflowControlFormDto? Form{ get; set; }
    public WorkflowControlContextDto? Context{ get; set; }

}

public sealed class WorkflowResultsOpenDto
{
    public bool Ok{ get; set; }
    public string Error{ get; set; } = "";
    public WorkflowResultsFormDto? Form{ get; set; }
    public WorkflowResultsContextDto? Context{ get; set; }
}

public sealed class WorkflowValueFormDto
{
    public string Name{ get; set; } = "";
    public string Formula{ get; set; } = "";
    public string Card{ get; set; } = "";
    public string Column{ get; set; } = "";
    public string Row{ get; set; } = "";
    public bool FromReport{ get; set; }
}

public sealed class WorkflowValueTableDto
{
    public List<string> Headings{ get; set; } = [];
    public List<string> Rows{ get; set; } = [];
    public string Title{ get; set; } = "";

    /// <summary>
    /// Derived only when read, with no stored value: a non-empty Title wins. Otherwise at most the
    /// first three headings are joined. For example, headings a, b, c, d give "a, b, c", and one
    /// heading a gives "a". With no title and no headings the name is empty.
    /// </summary>
    public string Name => Title.Length > 0 ? Title : string.Join(", ", Headings.Take(3));
}

public sealed class TextCardContentDto
{
    public string Style{ get; set; } = "number";
    public string Value{ get; set; } = "";
    /// <summary>
    /// Nullable so a missing number is not confused with zero.
    /// </summary>
    public double? Number{ get; set; }
    public string Label{ get; set; } = "";
    public string Caption{ get; set; } = "";
    public string Text{ get; set; } = "";
    public string? Problem{ get; set; }
    /// <summary>
    /// Null means no colour is set, and the class does not fix how many components a colour has.
    /// </summary>
    public List<double>? ValueColor{ get; set; }
    /// <summary>
    /// Created eagerly so Look is non-null by default. Its numeric sizes and BorderWidth start at
    /// zero.
    /// </summary>
    public TextCardLookDto Look{ get; set; } = new ();
}

public sealed class TextCardLookDto
{
    public string? FontFamily{ get; set; }
    public bool Bold{ get; set; }
    public bool Italic{ get; set; }
    public double Size{ get; set; }
    public double LabelSize{ get; set; }
    public double CaptionSize{ get; set; }
    public List<double>? TextColor{ get; set; }
    public List<double>? LabelColor{ get; set; }
    public List<double>? CaptionColor{ get; set; }
    public List<double>? Background{ get; set; }
    public List<double>? Border{ get; set; }
    public double BorderWidth{ get; set; }
    public string Alignment{ get; set; } = "";
    public string VerticalAlignment{ get; set; } = "";
}

public sealed class WorkflowValueCardDto
{
    public string Name{ get; set; } = "";
    public string Title{ get; set; } = "";
    public List<WorkflowValueTableDto> Tables{ get; set; } = [];
    public List<CardRowOutputDto> RowOutputs{ get; set; } = [];
}

public sealed class CardRowOutputDto
{
    public string Key{ get; set; } = "";
    public string Title{ get; set; } = "";
    public string Name{ get; set; } = "";
}

public sealed class WorkflowValueOpenDto
{
    public bool Ok{ get; set; }
    public string Error{ get; set; } = "";
    public WorkflowValueFormDto? Form{ get; set; }
    /// <summary>
    /// Unlike the other Open classes, Context here is an unsigned number, not a context object.
    /// </summary>
    public ulong Context{ get; set; }
    public List<WorkflowValueCardDto> Cards{ get; set; } = [];
    public List<string> Variables{ get; set; } = [];
}
