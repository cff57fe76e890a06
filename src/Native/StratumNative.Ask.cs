using System.Runtime.InteropServices;

namespace StratumWin.Native;

// Ask and chooser bridge calls.
internal static partial class StratumNative
{
    /// <summary>Ask answer build; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_answer_build", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskAnswerBuildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson,
        int index, [MarshalAs(UnmanagedType.LPUTF8Str)] string locked);

    /// <summary>Ask answer building; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_answer_building", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskAnswerBuildingPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson,
        int buildOutright, [MarshalAs(UnmanagedType.LPUTF8Str)] string locked);

    /// <summary>Ask can explain: nonzero means yes.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_can_explain", CallingConvention = CallingConvention.Cdecl)]
    public static extern int AskCanExplain(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisID);

    /// <summary>Ask feedback; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_feedback", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskFeedbackPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string comment,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string platform, [MarshalAs(UnmanagedType.LPUTF8Str)] string historyJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string onScreenAnalysis,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string onScreenTitle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string language);

    /// <summary>Ask local decide; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_local_decide", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskLocalDecidePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string replyJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

    /// <summary>Ask local doubt; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_local_doubt", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskLocalDoubtPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string replyJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson, int gateDoubted,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string handOffToken, [MarshalAs(UnmanagedType.LPUTF8Str)] string locked);

    /// <summary>Ask offer build; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_offer_build", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskOfferBuildPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson, int index,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string locked);

    /// <summary>Ask reading cards; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_reading_cards", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskReadingCardsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisID);

    /// <summary>Ask reading title; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_reading_title", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskReadingTitlePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysisID);

    /// <summary>Ask reply building; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_reply_building", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskReplyBuildingPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string pendingJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string typed, int buildOutright,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? locked);

    /// <summary>Ask reply plan; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_reply_plan", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskReplyPlanPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string pendingJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string typed);

    /// <summary>Ask request; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_request", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskRequestPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string typed,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string place, [MarshalAs(UnmanagedType.LPUTF8Str)] string depth,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string historyJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string onScreenAnalysis,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string onScreenTitle,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string language);

    /// <summary>Ask stack naming body; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_stack_naming_body", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskStackNamingBodyPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string planJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string requestJson);

    /// <summary>Ask turn line; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_ask_turn_line", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint AskTurnLinePtr([MarshalAs(UnmanagedType.LPUTF8Str)] string kind,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string detail);

    /// <summary>Chooser compare models line; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_compare_models_line", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserCompareModelsLinePtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string analysis);

    /// <summary>Chooser create picked; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_create_picked", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserCreatePickedPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string fork,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string chart, [MarshalAs(UnmanagedType.LPUTF8Str)] string output,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string analysis);

    /// <summary>Chooser fork answers for; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_fork_answers_for", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserForkAnswersForPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string fork);

    /// <summary>Chooser fork answers; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_fork_answers", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserForkAnswersPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string fork);

    /// <summary>Chooser intents; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_intents", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserIntentsPtr();

    /// <summary>Chooser options; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_options", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserOptionsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string split, [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string partner, [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson);

    /// <summary>Chooser ordered picks; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_ordered_picks", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserOrderedPicksPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string currentJson,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string chosenJson);

    /// <summary>Chooser preparation columns; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_preparation_columns", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserPreparationColumnsPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson);

    /// <summary>Chooser pruned seed; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_pruned_seed", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserPrunedSeedPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson);

    /// <summary>Chooser seed; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_seed", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserSeedPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent);

    /// <summary>Chooser step; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_chooser_step", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ChooserStepPtr(nint ds, [MarshalAs(UnmanagedType.LPUTF8Str)] string intent,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string outcome, [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondFactor, [MarshalAs(UnmanagedType.LPUTF8Str)] string partner,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string measuresJson, [MarshalAs(UnmanagedType.LPUTF8Str)] string fork);

    /// <summary>Stack setup; a bridge string.</summary>
    [DllImport("StratumBridge", EntryPoint = "stratum_stack_setup", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint StackSetupPtr([MarshalAs(UnmanagedType.LPUTF8Str)] string stepToken,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string valueName,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string descriptorName);
}
