using System.Collections.Generic;
using System.Text.Json;
using System.Windows;

namespace StratumWin.Controls;

// The montage filter as declared: its answers, buttons, fields and columns.
internal sealed class MontageFilterDto
{
    /// <summary>
    /// The filter as a whole is active; each field also carries its own Filtering flag.
    /// </summary>
    public bool Filtering { get; set; }
    public List<WorkflowAnswerControlDto> Answers { get; set; } = [];
    public List<MontageButtonDto> Buttons { get; set; } = [];
    public List<string> Tabs { get; set; } = [];
    /// <summary>
    /// Columns are held as nested lists; the shown code does not give the inner lists' layout.
    /// </summary>
    public List<List<string>> AllColumns { get; set; } = [];
    public List<string> Functions { get; set; } = [];
    public List<WorkflowAnswerControlDto> HiddenAnswers { get; set; } = [];
    public List<List<string>> MarkColors { get; set; } = [];
    public List<MontageFilterFieldDto> Fields { get; set; } = [];
    public List<List<string>> Columns { get; set; } = [];
    public string Readout { get; set; } = "";
}

// One filter field: a column's levels or its numeric window.
internal sealed class MontageFilterFieldDto
{
    public string Column { get; set; } = "";
    public string Label { get; set; } = "";
    public List<string> Levels { get; set; } = [];
    /// <summary>
    /// Low and High are both optional, so a window may be open at either end.
    /// </summary>
    public double? Low { get; set; }
    public double? High { get; set; }
    public string Summary { get; set; } = "";
    public bool Filtering { get; set; }
    /// <summary>
    /// Choices is null when the field offers nothing to pick; a null Levels inside it likewise
    /// means no level list.
    /// </summary>
    public MontageFilterChoicesDto? Choices { get; set; }
    public List<MontageFilterChoiceDto> Named { get; set; } = [];
    /// <summary>
    /// Multiple says whether Chosen may hold more than one level.
    /// </summary>
    public bool Multiple { get; set; }
    public List<string> Chosen { get; set; } = [];
    public List<string> AllLevels { get; set; } = [];
}

// One button, as declared.
internal sealed class MontageButtonDto
{
    public string Label { get; set; } = "";
    public string Kind { get; set; } = "";
    public bool Enabled { get; set; }
    public bool On { get; set; }
    /// <summary>
    /// Run is null when the button has nothing to run; With holds named string arguments for it.
    /// </summary>
    public string? Run { get; set; }
    public Dictionary<string, string> With { get; set; } = [];
    public List<string> Asks { get; set; } = [];
    /// <summary>
    /// Color is optional; null leaves the button uncoloured.
    /// </summary>
    public int? Color { get; set; }
}

// One declared class label: its levels and its numeric window.
internal sealed class MontageFilterChoiceDto
{
    public List<string> Levels { get; set; } = [];
    public double? Low { get; set; }
    public double? High { get; set; }
    public string Label { get; set; } = "";
}

// The choices a field can offer: its levels, or the span of its values.
internal sealed class MontageFilterChoicesDto
{
    public List<string>? Levels { get; set; }
    public double? Low { get; set; }
    public double? High { get; set; }
    /// <summary>
    /// Dates marks a span whose Low and High stand for dates rather than plain numbers.
    /// </summary>
    public bool Dates { get; set; }
}
