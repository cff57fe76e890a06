using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Workflow bridge calls: scripts, blocks, card setups, rules, favourites.
internal static partial class StratumNative
{
    /// <summary>Workflow ask done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_ask_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowAskDonePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string askJson);

    /// <summary>Workflow ask offers.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_ask_offers", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowAskOffers(nint context, [MarshalAs(UnmanagedType.LPUTF8Str)] string kind);

    /// <summary>Workflow block sets up a card: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_block_sets_up_a_card", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowBlockSetsUpACard([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson);

    /// <summary>Workflow blocks edit; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_blocks_edit", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowBlocksEditPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string opJson);

    /// <summary>Workflow blocks; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_blocks", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowBlocksPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    /// <summary>Workflow card setup done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_card_setup_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowCardSetupDonePtr(nint setup, [MarshalAs(UnmanagedType.LPUTF8Str)] string? text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string chosenJson);

    /// <summary>Workflow card setup free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_card_setup_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowCardSetupFree(nint setup);

    /// <summary>Workflow card setup open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_card_setup_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowCardSetupOpenPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string addId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? file,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);

    /// <summary>Workflow card setup variables; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_card_setup_variables", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowCardSetupVariablesPtr(nint setup);

    /// <summary>Workflow card setups forget.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_card_setups_forget", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowCardSetupsForget();

    /// <summary>Workflow check; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_check", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowCheckPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);

    /// <summary>Workflow code asks: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_code_asks", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowCodeAsks(int isFromElsewhere, [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefsJson);

    /// <summary>Workflow command free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_command_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowCommandFree(nint setup);

    /// <summary>Workflow command verb; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_command_verb", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowCommandVerbPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson);

    /// <summary>Workflow control done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_control_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowControlDonePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string formJson);

    /// <summary>Workflow control open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_control_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowControlOpenPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? file,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);

    /// <summary>Workflow favorite missing; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_favorite_missing", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowFavoriteMissingPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Workflow favorites contains: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_favorites_contains", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowFavoritesContains([MarshalAs(UnmanagedType.LPUTF8Str)] string listJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Workflow favorites edit; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_favorites_edit", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowFavoritesEditPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string listJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string path, int op);

    /// <summary>Workflow favorites menu; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_favorites_menu", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowFavoritesMenuPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string listJson);

    /// <summary>Workflow file identity; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_file_identity", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowFileIdentityPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Workflow inputs; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_inputs", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowInputsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string? text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? path);

    /// <summary>Workflow insert menu; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_insert_menu", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowInsertMenuPtr();

    /// <summary>Workflow interpreters missing; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_interpreters_missing", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowInterpretersMissingPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string path);

    /// <summary>Workflow item language.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_item_language", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowItemLanguage([MarshalAs(UnmanagedType.LPUTF8Str)] string item);

    /// <summary>Workflow log limit.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_log_limit", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowLogLimit();

    /// <summary>Workflow palette; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_palette", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowPalettePtr();

    /// <summary>Workflow results done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_results_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowResultsDonePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string formJson);

    /// <summary>Workflow results open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_results_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowResultsOpenPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? file,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);

    /// <summary>Workflow rows open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rows_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowRowsOpenPtr(nint setup);

    /// <summary>Workflow rule done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rule_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowRuleDonePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? name,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formJson);

    /// <summary>Workflow rule free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rule_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowRuleFree(nint context);

    /// <summary>Workflow rule kind: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rule_kind", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowRuleKind([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson);

    /// <summary>Workflow rule open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rule_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowRuleOpenPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? file,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);

    /// <summary>Workflow rule preview; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_rule_preview", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowRulePreviewPtr(nint context,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string formJson);

    /// <summary>Workflow run; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowRunPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string path,
        out nint derivedHandle, [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson);

    /// <summary>Workflow script check; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_script_check", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowScriptCheckPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress, int asNew,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string identity);

    /// <summary>Workflow script new; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_script_new", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowScriptNewPtr(nint ds);

    /// <summary>Workflow script read; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_script_read", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowScriptReadPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string? path);

    /// <summary>Workflow script run; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_script_run", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowScriptRunPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string filePath, out nint tablesHandle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, int asNew,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string identity);

    /// <summary>Workflow script save; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_script_save", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowScriptSavePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? path, [MarshalAs(UnmanagedType.LPUTF8Str)] string? opened);

    /// <summary>Workflow set open tables.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_set_open_tables", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowSetOpenTables([MarshalAs(UnmanagedType.LPUTF8Str)] string handlesJson);

    /// <summary>Workflow value done; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_value_done", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowValueDonePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string formJson);

    /// <summary>Workflow value free.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_value_free", CallingConvention = CallingConvention.Cdecl)]
    public static extern void WorkflowValueFree(nint context);

    /// <summary>Workflow value kind.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_value_kind", CallingConvention = CallingConvention.Cdecl)]
    public static extern int WorkflowValueKind([MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson);

    /// <summary>Workflow value open; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_workflow_value_open", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint WorkflowValueOpenPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string text,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pathJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string? file,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string workflowAnswersJson, nint progress);
}
