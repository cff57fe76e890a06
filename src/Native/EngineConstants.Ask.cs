namespace StratumWin.Native
{
    public static partial class EngineConstants
    {
        // The local answerer's settings (the "local ask" part of the engine's constants). Defaults
        // apply only when the payload omits the key; a message the engine omits keeps a sentence,
        // because an empty availability message means "ready".
        public sealed partial class AskPayload
        {
            /// <summary>How long an availability probe of the local model server may take.</summary>
            public double AvailabilityTimeoutSeconds { get; set; } = 3;
            /// <summary>How long a model download may go on with no backend answering.</summary>
            public double PullTimeoutSeconds { get; set; } = 600;
            /// <summary>How long the gate (the local classifier) may take.</summary>
            public double GateTimeoutSeconds { get; set; } = 30;
            /// <summary>The pause between two reads of a download's progress.</summary>
            public int PullProgressPollMilliseconds { get; set; } = 500;

            /// <summary>The chat and classify paths on the local model server.</summary>
            public string ChatPath { get; set; } = "";
            public string ClassifyPath { get; set; } = "";

            /// <summary>The request's model key, the router's model tag, the reply's reason key and
            /// the reason that says the router made no inference.</summary>
            public string JsonModelKey { get; set; } = "model";
            public string StratumModelTag { get; set; } = "";
            public string JsonReasonKey { get; set; } = "reason";
            public string NoInferenceReason { get; set; } = "";

            public string ReadyMessage { get; set; } = Loc.T("Ready");
            public string NotRunningYetMessage { get; set; } = Loc.T("The local AI runtime is not running yet.");
            public string AutoHostNotStartedMessage { get; set; } = Loc.T("The local AI runtime was not started.");
            public string UnloadedAfterPrepareMessage { get; set; } =
                Loc.T("The local model is ready; it was unloaded from memory until the next question.");
        }

        /// <summary>Routes on the local inference service.</summary>
        public static class Endpoints
        {
            /// <summary>The router's chat route: a local chat request is posted here as it is.</summary>
            public const string OllamaRouterRoute = "/api/chat";
        }
    }
}
