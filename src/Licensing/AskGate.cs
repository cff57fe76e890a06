using System.Runtime.InteropServices;

namespace StratumWin.Licensing;

/// <summary>The in-app AI's opening — the engines' own line.
/// Every line the customer reads before a provider has answered
/// is chosen by the engines. A token the engines do not know gets
/// the internal-error line.</summary>
public enum AskGateCode
{
    /// <summary>
    /// Wire words come from Token, never the ordinal, so members can be reordered without changing
    /// what is sent to the engines.
    /// </summary>
    Signed,
    SubscriptionActive,
    LifetimeActive,
    Unsigned,
    Expired,
    NoMachineBound,
    InternalError,
    BadKeyFormat,
    ActivationServerUnreachable,
    Locked,
    HoleNotResolved,
    Down,
    MultipleCandidates,
    Evaluation,
    LifetimeEditionUpgrade,
    LifetimeFreeUpgrade,
    LifetimeNewMachine,
    SubscriptionRenewal,
    KeyBelongsToAnotherAccount,
}

public static class AskGate
{
    /// <summary>
    /// Every entry point below binds to this native library by name. A missing library or export
    /// throws at the first call, not at load.
    /// </summary>
    private const string Dll = "StratumBridge";

    [DllImport(Dll, EntryPoint = "stratum_ask_gate_line",
        CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr StratumAskGateLine(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string token,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string place);

    [DllImport(Dll, EntryPoint = "stratum_ask_gate_tokens",
        CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr StratumAskGateTokens();

    [DllImport(Dll, EntryPoint = "stratum_ask_gate_places",
        CallingConvention = CallingConvention.Cdecl)]
    private static extern IntPtr StratumAskGatePlaces();

    [DllImport(Dll, EntryPoint = "stratum_string_free",
        CallingConvention = CallingConvention.Cdecl)]
    private static extern void StratumStringFree(IntPtr p);

    /// <summary>The wire word for a code. A word this shell does not
    /// know reads as the internal error.</summary>
    public static AskGateCode Parse(string token) => token switch
    {
        "signed" => AskGateCode.Signed,
        "subscription_active" => AskGateCode.SubscriptionActive,
        "lifetime_active" => AskGateCode.LifetimeActive,
        "unsigned" => AskGateCode.Unsigned,
        "expired" => AskGateCode.Expired,
        "no_machine_bound" => AskGateCode.NoMachineBound,
        "bad_key_format" => AskGateCode.BadKeyFormat,
        "activation_server_unreachable" => AskGateCode.ActivationServerUnreachable,
        "locked" => AskGateCode.Locked,
        "hole_not_resolved" => AskGateCode.HoleNotResolved,
        "down" => AskGateCode.Down,
        "multiple_candidates" => AskGateCode.MultipleCandidates,
        "internal_error" => AskGateCode.InternalError,
        "evaluation" => AskGateCode.Evaluation,
        "lifetime_edition_upgrade" => AskGateCode.LifetimeEditionUpgrade,
        "lifetime_free_upgrade" => AskGateCode.LifetimeFreeUpgrade,
        "lifetime_new_machine" => AskGateCode.LifetimeNewMachine,
        "subscription_renewal" => AskGateCode.SubscriptionRenewal,
        "key_belongs_to_another_account" => AskGateCode.KeyBelongsToAnotherAccount,
        _ => AskGateCode.InternalError,
    };

    /// <summary>A code's wire word; the internal error and any code
    /// without a word of its own read as the internal-error word.</summary>
    public static string Token(AskGateCode code) => code switch
    {
        AskGateCode.Signed => "signed",
        AskGateCode.SubscriptionActive => "subscription_active",
        AskGateCode.LifetimeActive => "lifetime_active",
        AskGateCode.Unsigned => "unsigned",
        AskGateCode.Expired => "expired",
        AskGateCode.NoMachineBound => "no_machine_bound",
        AskGateCode.BadKeyFormat => "bad_key_format",
        AskGateCode.ActivationServerUnreachable => "activation_server_unreachable",
        AskGateCode.Locked => "locked",
        AskGateCode.HoleNotResolved => "hole_not_resolved",
        AskGateCode.Down => "down",
        AskGateCode.MultipleCandidates => "multiple_candidates",
        AskGateCode.InternalError => "internal_error",
        AskGateCode.Evaluation => "evaluation",
        AskGateCode.LifetimeEditionUpgrade => "lifetime_edition_upgrade",
        AskGateCode.LifetimeFreeUpgrade => "lifetime_free_upgrade",
        AskGateCode.LifetimeNewMachine => "lifetime_new_machine",
        AskGateCode.SubscriptionRenewal => "subscription_renewal",
        AskGateCode.KeyBelongsToAnotherAccount => "key_belongs_to_another_account",
        _ => "internal_error",
    };

    /// <summary>The wire word back to its code; an unknown word is
    /// the internal error.</summary>
    public static AskGateCode FromToken(string token)
    {
        // InternalError is skipped in the loop because the fallback return below already yields
        // it. Any word without a match, including null, also lands there.
        foreach (AskGateCode code in Enum.GetValues<AskGateCode>())
            if (code != AskGateCode.InternalError && Token(code) == token)
                return code;
        return AskGateCode.InternalError;
    }

    /// <summary>The whole list of wire words the engines know.</summary>
    public static string[] EngineTokens()
        => Read(StratumAskGateTokens());

    /// <summary>The places the engines choose a line for.</summary>
    public static string[] EnginePlaces()
        => Read(StratumAskGatePlaces());

    /// <summary>
    /// Takes ownership of a native string and always frees it, even when decoding throws. A null
    /// pointer yields an empty array and nothing to free.
    /// </summary>
    private static string[] Read(IntPtr p)
    {
        // Returns before the try so StratumStringFree is never called on a null pointer.
        if (p == IntPtr.Zero) return [];
        try
        {
            var raw = Marshal.PtrToStringUTF8(p) ?? string.Empty;
            // Lines are split on '\n' with empty entries dropped. For example, "signed\nlocked\n"
            // gives two words, not three.
            return raw.Length == 0
                ? []
                : raw.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }
        finally { StratumStringFree(p); }
    }

    /// <summary>The place keys the shell sends. The string
    /// literals are the contract — never an ordinal: a reordering
    /// must not change what a place means on the wire.</summary>
    public static class Place
    {
        /// <summary>
        /// These literals are sent to the engines as they stand. Editing one changes which line the
        /// engines pick for that place.
        /// </summary>
        public const string Question = "question";
        public const string QuestionWithNoHelp = "question_no_help";
        public const string HandOff = "hand_off";
        public const string HandOffWithNoHelp = "hand_off_no_help";
    }

    /// <summary>The opening line of a turn — before any provider has
    /// answered, the engines' word. Null when the engines give no
    /// line: the shell then keeps its own.</summary>
    public static string? QuestionLine(AskGateCode code, bool helpAnswered,
        bool afterHandOff = false)
    {
        // helpAnswered selects the "_no_help" variant of each place. afterHandOff chooses between
        // the question pair and the hand-off pair. That makes four places in all.
        if (!afterHandOff)
            return Line(code, helpAnswered ? Place.QuestionWithNoHelp : Place.Question);
        return Line(code, helpAnswered ? Place.HandOffWithNoHelp : Place.HandOff);
    }

    private static string? Line(AskGateCode code, string place)
    {
        // The code travels as its wire word, so a code without a word of its own is sent as
        // "internal_error".
        var p = StratumAskGateLine(Token(code), place);
        // A null pointer means the engines chose no line, and there is nothing to free.
        if (p == IntPtr.Zero)
            return null;
        try
        {
            var line = Marshal.PtrToStringUTF8(p);
            // An empty string is treated like no line, so the shell keeps its own text rather than
            // showing a blank.
            return string.IsNullOrEmpty(line) ? null : line;
        }
        finally { StratumStringFree(p); }
    }
}
