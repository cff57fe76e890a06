using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

// Montage filter-bar bridge calls.
internal static partial class StratumNative
{
    /// <summary>Montage button add: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_button_add", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MontageButtonAdd(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string buttonJson);

    /// <summary>Montage button press.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_button_press", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MontageButtonPress(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        int index);

    /// <summary>Montage button remove: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_button_remove", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MontageButtonRemove(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        int index);

    /// <summary>Montage filter caption; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_caption", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MontageFilterCaptionPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>Montage filter column offer; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_column_offer", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MontageFilterColumnOfferPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string column);

    /// <summary>Montage filter JSON; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_json", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MontageFilterJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>Montage filter pick: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_pick", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MontageFilterPick(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string column, [MarshalAs(UnmanagedType.LPUTF8Str)] string label);

    /// <summary>Montage filter set: writes the filter's fields back as JSON; nonzero means it took.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_set", CallingConvention = CallingConvention.Cdecl)]
    public static extern int MontageFilterSet(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string fieldsJson);

    /// <summary>Montage function run: runs one of the montage's workflow functions with its values
    /// (a JSON object of names to strings); a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_function_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint MontageFunctionRunPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string function, [MarshalAs(UnmanagedType.LPUTF8Str)] string valuesJson);

    /// <summary>Montage mark color.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_mark_color", CallingConvention = CallingConvention.Cdecl)]
    public static extern void MontageMarkColor(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage, int index,
        int slot);

    /// <summary>Montage question shown.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_question_shown", CallingConvention = CallingConvention.Cdecl)]
    public static extern void MontageQuestionShown(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name, int shown);

    /// <summary>The montage's column names, as a JSON bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_columns_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint MontageColumnsJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>The montage's row-mark names, as a JSON bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_mark_names_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint MontageMarkNamesJsonPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>The workflow functions the montage can run, as a JSON bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_workflow_functions_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint MontageWorkflowFunctionsJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>The montage's question panels, as a JSON bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_montage_filter_answers_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint MontageFilterAnswersJsonPtr(nint ds,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string montage);

    /// <summary>Reads the question panels' JSON object, property names in any case.</summary>
    private static readonly JsonSerializerOptions MontageJsonOpts = new() { PropertyNameCaseInsensitive = true };

    /// <summary>The montage's question panels, by name.</summary>
    public sealed class MontageFilterAnswersDto
    {
        public List<string> Panels { get; set; } = [];
    }

    /// <summary>The montage's column names; empty when the bridge gives none.</summary>
    public static IReadOnlyList<string> MontageColumns(nint ds, string montage) => MontageStringList(MontageColumnsJsonPtr(ds, montage));

    /// <summary>The montage's row-mark names; empty when the bridge gives none.</summary>
    public static IReadOnlyList<string> MontageMarkNames(nint ds, string montage) => MontageStringList(MontageMarkNamesJsonPtr(ds, montage));

    /// <summary>The workflow functions the montage can run; empty when the bridge gives none.</summary>
    public static IReadOnlyList<string> MontageWorkflowFunctions(nint ds, string montage)
        => MontageStringList(MontageWorkflowFunctionsJsonPtr(ds, montage));

    /// <summary>The montage's question panels; no panels when the bridge gives none.</summary>
    public static MontageFilterAnswersDto MontageFilterAnswers(nint ds, string montage)
    {
        var json = TakeString(MontageFilterAnswersJsonPtr(ds, montage));
        return string.IsNullOrEmpty(json) ? new MontageFilterAnswersDto()
            : JsonSerializer.Deserialize<MontageFilterAnswersDto>(json, MontageJsonOpts) ?? new MontageFilterAnswersDto();
    }

    /// <summary>A JSON array of strings from the bridge; empty for a null reply.</summary>
    private static IReadOnlyList<string> MontageStringList(nint ptr)
    {
        var json = TakeString(ptr);
        return string.IsNullOrEmpty(json) ? [] : JsonSerializer.Deserialize<List<string>>(json) ?? [];
    }
}
