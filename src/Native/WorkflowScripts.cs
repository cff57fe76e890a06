using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StratumWin.Native
{
    /// <summary>The .stratum-wf lifecycle. The interpretation — Run as a Study or as
    /// a Complex Sample, and each command's op list — lives inside the engine
    /// (stratum-core/workflow); Windows only runs the ops it is handed.</summary>
    public static class WorkflowScripts
    {
        /// <summary>
        /// The same options as Dataset, so the names in each DTO map the same way on both sides of
        /// the bridge.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOpts = Dataset.JsonOpts;

        /// <summary>What the analysis a command runs needs but the script does not have
        /// yet — the feature packages whose interpreter is missing on this machine. The UI
        /// offers each one's install commands and reloads the engine so the next Run can
        /// switch.</summary>
        public static List<int> InterpretersMissing(string text, string path)
        {
            // The string from the engine is taken once through TakeString; an empty reply or
            // malformed JSON both yield an empty list, so the UI then offers no installs.
            string json = StratumNative.TakeString(StratumNative.WorkflowInterpretersMissingPtr(text, path));
            try
            {
                return string.IsNullOrEmpty(json)
                    ? new List<int>()
                    : JsonSerializer.Deserialize<List<int>>(json) ?? new List<int>();
            }
            catch
            {
                return new List<int>();
            }
        }

        /// <summary>Add the PATH entries developer tools (python, java, npm) installed
        /// to, so a feature's setup commands — and then its run command — find them.
        /// The process keeps the PATH it started with, which lacks entries added to
        /// the user and machine settings since.</summary>
        internal static void RefreshPath()
        {
            // Any failure reading or setting the environment is swallowed; the process then keeps
            // its old PATH and a tool may just not be found.
            try
            {
                var have = (Environment.GetEnvironmentVariable("PATH") ?? "")
                    .Split(';', StringSplitOptions.RemoveEmptyEntries);
                // Duplicates already in the live PATH collapse here only for comparison; they are
                // never removed from PATH itself.
                var seen = new HashSet<string>(have, StringComparer.OrdinalIgnoreCase);
                var added = new List<string>();
                foreach (var target in new[] { EnvironmentVariableTarget.User, EnvironmentVariableTarget.Machine })
                {
                    var parts = (Environment.GetEnvironmentVariable("PATH", target) ?? "")
                        .Split(';', StringSplitOptions.RemoveEmptyEntries);
                    foreach (var raw in parts)
                    {
                        // Registry PATH values can hold unexpanded references such as
                        // %USERPROFILE%, so each entry is expanded before it is compared with the
                        // live PATH, which is already expanded.
                        var p = Environment.ExpandEnvironmentVariables(raw);
                        // The set is seeded with the current entries and compared without regard
                        // to case, because Windows paths are case-insensitive; an entry in both
                        // User and Machine is added once, from User, since User is read first.
                        if (seen.Add(p)) added.Add(p);
                    }
                }
                // PATH is left untouched when nothing is new, so calling this repeatedly leaves
                // PATH unchanged after the first refresh.
                if (added.Count > 0)
                    Environment.SetEnvironmentVariable("PATH",
                        string.Join(";", new[] { Environment.GetEnvironmentVariable("PATH") ?? "" }
                            .Concat(added).Where(x => x.Length > 0)));
            }
            catch { }
        }

        /// <summary>
        /// The command kinds the studio palette offers; an empty or unreadable reply gives an empty
        /// palette rather than an error.
        /// </summary>
        public static List<WorkflowPaletteKindDto> Palette()
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowPalettePtr());
            if (string.IsNullOrEmpty(json)) return new List<WorkflowPaletteKindDto>();
            try
            {
                return JsonSerializer.Deserialize<List<WorkflowPaletteKindDto>>(json, JsonOpts)
                       ?? new List<WorkflowPaletteKindDto>();
            }
            catch { return new List<WorkflowPaletteKindDto>(); }
        }

        /// <summary>The studio's Insert menu, grouped, in the engine's order.</summary>
        public static List<WorkflowInsertMenu> InsertMenu()
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowInsertMenuPtr());
            if (string.IsNullOrEmpty(json)) return new List<WorkflowInsertMenu>();
            try
            {
                return JsonSerializer.Deserialize<List<WorkflowInsertMenu>>(json, JsonOpts)
                       ?? new List<WorkflowInsertMenu>();
            }
            catch { return new List<WorkflowInsertMenu>(); }
        }

        /// <summary>Write a command as it will be Run — its options in one Set Options
        /// block and the analyses in order — with the chosen tables shown against it.
        /// The column variables are everything any of them writes.</summary>
        public static (string Text, List<string> Notes) New(Dataset? ds)
        {
            // A null dataset is passed as a zero handle, and the engine writes the command without
            // tables against it.
            var json = StratumNative.TakeString(
                StratumNative.WorkflowScriptNewPtr(ds?.Handle ?? IntPtr.Zero));
            if (string.IsNullOrEmpty(json))
                return ("", new List<string>());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowScriptResult>(json, JsonOpts) ?? new WorkflowScriptResult();
                // Notes are rendered from the whole reply rather than from the DTO, so they come
                // out localised through Loc.T.
                return (dto.Text, BridgeError.RenderNotes(json, Loc.T));
            }
            catch { return ("", new List<string>()); }
        }

        /// <summary>A .stratum is Python and opens as Python; a .stratum-wf must be a
        /// command but need not be current — its commands can be Turned Off. It opens
        /// to be edited either way.</summary>
        public static (bool Ok, string? Error, string Text, string Opened) Open(string? path)
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowScriptReadPtr(path));
            if (string.IsNullOrEmpty(json))
                return (false, "Open Workflow failed.", "", "");
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowScriptResult>(json, JsonOpts) ?? new WorkflowScriptResult();
                // The rendered op message wins over the raw Error so the user sees it localised;
                // Ok comes from the engine even when a message is present.
                return (dto.Ok, BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto.Text, dto.Opened);
            }
            catch { return (false, "Open Workflow failed.", "", ""); }
        }

        /// <summary>Write a Workflow to <paramref name="path"/>, returning why it failed.
        /// The engine renders the Workflow and frames it — a .stratum-wf holds the
        /// Workflow inside the Stratum document format — and Windows writes the bytes.</summary>
        public static (bool Ok, string? Error) Save(string text, string? path, string? opened = null)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowScriptSavePtr(text, path, opened));
            if (string.IsNullOrEmpty(json))
                return (false, "Save failed.");
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowSaveResult>(json, JsonOpts) ?? new WorkflowSaveResult();
                // On failure nothing is written to disk, so an existing file at path is left as it
                // was.
                if (!dto.Ok) return (false, BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error);
                // The engine returns the framed file as base64 and Windows writes the bytes; a
                // malformed File string throws here and is reported as the generic "Save failed."
                var err = Dataset.WriteExportFile(path, Convert.FromBase64String(dto.File));
                // Success returns "" rather than null as its Error, which differs from callers
                // that test Error for null.
                return err == null ? (true, "") : (false, err);
            }
            catch { return (false, "Save failed."); }
        }

        /// <summary>The command list of a Workflow, each command with the analyses it
        /// makes and the tables it writes — what the studio draws.</summary>
        public static WorkflowBlocksDto Blocks(string text)
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowBlocksPtr(text));
            if (string.IsNullOrEmpty(json))
                return new WorkflowBlocksDto();
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowBlocksDto>(json, JsonOpts) ?? new WorkflowBlocksDto();
                // Error is replaced only on failure; a successful reply keeps whatever Error field
                // the engine sent.
                if (!dto.Ok)
                    dto.Error = BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error;
                return dto;
            }
            catch { return new WorkflowBlocksDto(); }
        }

        /// <summary>Set up a command: its options and the analyses it makes. Ok=false
        /// only when the command cannot be set up; Mode is its
        /// Study/Complex Sample choice, "" when it is a plain command.</summary>
        public static (bool Ok, string? Error, nint Setup, Dataset? Dataset, string AnalysisId, string Mode, string Text)
            CardSetupOpen(Dataset? ds, string text, List<int> path, string addId, string? file,
                          IReadOnlyDictionary<string, List<string>>? answers,
                          nint progress = 0)
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowCardSetupOpenPtr(
                ds?.Handle ?? IntPtr.Zero, text, JsonSerializer.Serialize(path), addId, file,
                Dataset.WorkflowAnswersJson(answers), progress));
            if (string.IsNullOrEmpty(json))
                return (false, "", IntPtr.Zero, null, "", "", "");
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowCardSetupDto>(json, JsonOpts) ?? new WorkflowCardSetupDto();
                // On failure no handles are returned, so there is nothing for the caller to free.
                if (!dto.Ok)
                    return (false, BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error,
                            IntPtr.Zero, null, "", "", "");
                // Setup and Dataset arrive as integers in JSON and become native handles here; the
                // caller owns Setup and must release it with CardSetupFree unless CardSetupDone
                // takes it over.
                return (true, "", new IntPtr((long)dto.Setup),
                    Dataset.FromHandle(new IntPtr((long)dto.Dataset)),
                    dto.AnalysisId, dto.Mode, dto.Text);
            }
            catch { return (false, "", IntPtr.Zero, null, "", "", ""); }
        }

        /// <summary>Write a command's options and its analyses. Ok=false with an
        /// error keeps the sheet open and writes nothing.</summary>
        public static (bool Ok, string? Error, string Text) CardSetupDone(
            nint setup, string? text, IEnumerable<string>? chosen = null)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowCardSetupDonePtr(setup, text, JsonSerializer.Serialize(chosen?.ToList() ?? new List<string>())));
            if (string.IsNullOrEmpty(json))
                return (false, "", "");
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowBlockEditDto>(json, JsonOpts) ?? new WorkflowBlockEditDto();
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto.Text);
            }
            catch { return (false, "", ""); }
        }

        /// <summary>Free an unfinished setup; its dataset goes with it unless it
        /// was handed over. Handles 0 is a no-op.</summary>
        public static void CardSetupFree(nint setup)
        {
            // A zero handle is skipped, so calling this after a failed CardSetupOpen or twice in a
            // row with zero is harmless.
            if (setup != IntPtr.Zero)
                StratumNative.WorkflowCardSetupFree(setup);
        }

        /// <summary>Start the rule dialog for the command at <paramref name="path"/> in
        /// <paramref name="text"/>. Ok=false only when the command has no rule.</summary>
        public static (bool Ok, string? Error, WorkflowRuleOpenDto Open)
            RuleOpen(Dataset? ds, string text, List<int> path, string? file,
                     IReadOnlyDictionary<string, List<string>>? answers,
                     nint progress = 0)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowRuleOpenPtr(ds?.Handle ?? IntPtr.Zero, text,
                    JsonSerializer.Serialize(path), file, Dataset.WorkflowAnswersJson(answers), progress));
            if (string.IsNullOrEmpty(json))
                return (false, "", new WorkflowRuleOpenDto());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowRuleOpenDto>(json, JsonOpts) ?? new WorkflowRuleOpenDto();
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto);
            }
            catch { return (false, "", new WorkflowRuleOpenDto()); }
        }

        /// <summary>Build and check the rule the sheet has right now.</summary>
        public static WorkflowRulePreviewDto RulePreview(nint context, WorkflowRuleFormDto form)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowRulePreviewPtr(context, JsonSerializer.Serialize(form, JsonOpts)));
            if (string.IsNullOrEmpty(json))
                return new WorkflowRulePreviewDto();
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowRulePreviewDto>(json, JsonOpts) ?? new WorkflowRulePreviewDto();
                // Only the "error" state gets a rendered message; other states keep the engine's
                // Error as sent.
                if (dto.State == "error")
                    dto.Error = BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error;
                return dto;
            }
            catch { return new WorkflowRulePreviewDto(); }
        }

        /// <summary>The Ask dialogs offered for the command — offer order after the
        /// sheet's base and its Output dialog.</summary>
        public static int AskOffers(nint context, string kind) =>
            StratumNative.WorkflowAskOffers(context, kind);

        /// <summary>True when the command at the path is one the rule dialog writes
        /// instead of a setup sheet.</summary>
        public static bool OpensRuleDialog(string text, List<int> path) =>
            StratumNative.WorkflowRuleKind(text, JsonSerializer.Serialize(path)) != 0;

        /// <summary>Free an unfinished rule; handles 0 is a no-op.</summary>
        public static void RuleFree(nint context)
        {
            // A zero context is skipped, as with the setup handle.
            if (context != IntPtr.Zero)
                StratumNative.WorkflowRuleFree(context);
        }

        /// <summary>The left side a binary operator lets a value hold: names or text.</summary>
        public static int ValueKind(string text, List<int> path) =>
            StratumNative.WorkflowValueKind(text, JsonSerializer.Serialize(path));

        /// <summary>Start the dialog for the Results command at the path.</summary>
        public static (bool Ok, string? Error, WorkflowResultsOpenDto Open)
            ResultsOpen(Dataset? ds, string text, List<int> path, string? file,
                        IReadOnlyDictionary<string, List<string>>? answers,
                        nint progress = 0)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowResultsOpenPtr(ds?.Handle ?? IntPtr.Zero, text,
                    JsonSerializer.Serialize(path), file, Dataset.WorkflowAnswersJson(answers), progress));
            if (string.IsNullOrEmpty(json))
                return (false, "", new WorkflowResultsOpenDto());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowResultsOpenDto>(json, JsonOpts) ?? new WorkflowResultsOpenDto();
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto);
            }
            catch { return (false, "", new WorkflowResultsOpenDto()); }
        }

        /// <summary>Open the Control command's dialog window — its widgets and the
        /// templates choosing offers. Ok=false only when it has no command widgets.</summary>
        public static (bool Ok, string? Error, WorkflowControlOpenDto Open)
            ControlOpen(Dataset? ds, string text, List<int> path, string? file,
                        IReadOnlyDictionary<string, List<string>>? answers,
                        nint progress = 0)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowControlOpenPtr(ds?.Handle ?? IntPtr.Zero, text,
                    JsonSerializer.Serialize(path), file, Dataset.WorkflowAnswersJson(answers), progress));
            if (string.IsNullOrEmpty(json))
                return (false, "", new WorkflowControlOpenDto());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowControlOpenDto>(json, JsonOpts) ?? new WorkflowControlOpenDto();
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto);
            }
            catch { return (false, "", new WorkflowControlOpenDto()); }
        }

        /// <summary>The verb of the command at the path — Control, Results, or "".</summary>
        public static string CommandVerb(string text, List<int> path) =>
            StratumNative.TakeString(
                StratumNative.WorkflowCommandVerbPtr(text, JsonSerializer.Serialize(path))) ?? "";

        /// <summary>Free a command dialog context.</summary>
        public static void CommandFree(nint setup) => StratumNative.WorkflowCommandFree(setup);

        /// <summary>Write the Control command's dialog form back over its path.</summary>
        public static (bool Ok, string? Error, string Text) ControlDone(
            string text, List<int> path, WorkflowControlFormDto form) =>
            Edited(StratumNative.TakeString(
                StratumNative.WorkflowControlDonePtr(text, JsonSerializer.Serialize(path),
                    JsonSerializer.Serialize(form, JsonOpts))));

        /// <summary>Write the Results dialog form back over its command's path.</summary>
        public static (bool Ok, string? Error, string Text) ResultsDone(
            string text, List<int> path, WorkflowResultsFormDto form) =>
            Edited(StratumNative.TakeString(
                StratumNative.WorkflowResultsDonePtr(text, JsonSerializer.Serialize(path),
                    JsonSerializer.Serialize(form, JsonOpts))));

        /// <summary>Start a value command's dialog; fed text while it stays open.</summary>
        public static (bool Ok, string? Error, WorkflowValueOpenDto Open)
            ValueOpen(Dataset? ds, string text, List<int> path, string? file,
                      IReadOnlyDictionary<string, List<string>>? answers,
                      nint progress = 0)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowValueOpenPtr(ds?.Handle ?? IntPtr.Zero, text,
                    JsonSerializer.Serialize(path), file, Dataset.WorkflowAnswersJson(answers), progress));
            if (string.IsNullOrEmpty(json))
                return (false, "", new WorkflowValueOpenDto());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowValueOpenDto>(json, JsonOpts) ?? new WorkflowValueOpenDto();
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto);
            }
            catch { return (false, "", new WorkflowValueOpenDto()); }
        }

        /// <summary>
        /// Frees a value dialog context; a zero context is skipped.
        /// </summary>
        public static void ValueFree(nint context)
        {
            if (context != IntPtr.Zero) StratumNative.WorkflowValueFree(context);
        }

        /// <summary>
        /// Writes the value dialog form back over the command at the path; the reply is read like
        /// every other single-command edit.
        /// </summary>
        public static (bool Ok, string? Error, string Text) ValueDone(
            string text, List<int> path, WorkflowValueFormDto form) =>
            Edited(StratumNative.TakeString(
                StratumNative.WorkflowValueDonePtr(text, JsonSerializer.Serialize(path),
                    JsonSerializer.Serialize(form, JsonOpts))));

        /// <summary>Rewrite the rule of the command at the path. Ok=false with the
        /// checker's complaint keeps the text untouched.</summary>
        public static (bool Ok, string? Error, string Text) RuleDone(
            string text, List<int> path, string? name, WorkflowRuleFormDto form) =>
            Edited(StratumNative.TakeString(
                StratumNative.WorkflowRuleDonePtr(text, JsonSerializer.Serialize(path),
                    name, JsonSerializer.Serialize(form, JsonOpts))));

        /// <summary>Apply an Ask dialog to the command at the path. Ok=false with the
        /// checker's complaint keeps the text untouched.</summary>
        public static (bool Ok, string? Error, string Text) AskDone(
            string text, List<int> path, WorkflowAskFormDto ask) =>
            Edited(StratumNative.TakeString(
                StratumNative.WorkflowAskDonePtr(text, JsonSerializer.Serialize(path),
                    JsonSerializer.Serialize(ask, JsonOpts))));

        /// <summary>
        /// The shared reader for edits that return rewritten text: an empty reply or bad JSON gives
        /// Ok=false with empty text, so callers must keep their own text instead of taking the
        /// empty string.
        /// </summary>
        private static (bool Ok, string? Error, string Text) Edited(string json)
        {
            if (string.IsNullOrEmpty(json))
                return (false, "", "");
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowBlockEditDto>(json, JsonOpts) ?? new WorkflowBlockEditDto();
                // The error is "" on success, never null, so callers can show it directly.
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto.Text);
            }
            catch { return (false, "", ""); }
        }

        /// <summary>The column variables an open setup would write — the condition
        /// builder's left side. Empty for a command with no variable slot.</summary>
        public static List<WorkflowColumnVariableDto> CardSetupVariables(nint setup)
        {
            var json = StratumNative.TakeString(StratumNative.WorkflowCardSetupVariablesPtr(setup));
            if (string.IsNullOrEmpty(json)) return new List<WorkflowColumnVariableDto>();
            try
            {
                return JsonSerializer.Deserialize<List<WorkflowColumnVariableDto>>(json, JsonOpts)
                       ?? new List<WorkflowColumnVariableDto>();
            }
            catch { return new List<WorkflowColumnVariableDto>(); }
        }

        /// <summary>True when the command at the path makes an analysis.</summary>
        public static bool SetsUpACard(string text, List<int> path) =>
            StratumNative.WorkflowBlockSetsUpACard(text, JsonSerializer.Serialize(path)) != 0;

        /// <summary>Add, Duplicate or Remove a command. Ok=false with the checker's
        /// complaint is a change that cannot run; nothing was rewritten. Slots carries
        /// the cards the edit added — each with its suggested table name.</summary>
        public static (bool Ok, string? Error, string Text, List<WorkflowSlotDto> Slots)
            EditBlocks(Dataset? ds, string text, object op)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowBlocksEditPtr(ds?.Handle ?? IntPtr.Zero, text,
                    JsonSerializer.Serialize(op)));
            if (string.IsNullOrEmpty(json))
                return (false, "", "", new List<WorkflowSlotDto>());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowBlockEditDto>(json, JsonOpts) ?? new WorkflowBlockEditDto();
                // Slots is only meaningful when Ok; on failure the text returned is not a rewrite.
                return (dto.Ok, dto.Ok ? "" : BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto.Text, dto.Slots);
            }
            catch { return (false, "", "", new List<WorkflowSlotDto>()); }
        }

        /// <summary>Every variable the script's analyses read and do not also produce,
        /// each with every rectangular table it occurs in. Empty for text that already
        /// has a Variables command, so a Workflow is never changed under the user.</summary>
        public static List<WorkflowInputDto> Inputs(Dataset? ds, string? text, string? path)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowInputsPtr(ds?.Handle ?? IntPtr.Zero, text, text == null ? path : null));
            try
            {
                return string.IsNullOrEmpty(json)
                    ? new List<WorkflowInputDto>()
                    : JsonSerializer.Deserialize<List<WorkflowInputDto>>(json, JsonOpts)
                      ?? new List<WorkflowInputDto>();
            }
            catch { return new List<WorkflowInputDto>(); }
        }

        /// <summary>Pass the open tables to the engine, so the Tables chooser and
        /// the column list read the window's own pages instead of reopening files.</summary>
        public static void PublishOpenTables()
        {
            // Only main windows with a dataset open contribute; each handle is sent as an unsigned
            // 64-bit number. With no application, or no open tables, an empty list is sent, which
            // clears what the engine had before.
            var handles = System.Windows.Application.Current?.Windows
                .OfType<MainWindow>()
                .Select(w => w.CurrentDataset)
                .Where(d => d != null)
                .Select(d => (ulong)d!.Handle.ToInt64())
                .ToList() ?? new List<ulong>();
            // This replaces the engine's list in full, so it must be called again whenever a
            // window opens or closes a table.
            StratumNative.WorkflowSetOpenTables(JsonSerializer.Serialize(handles));
        }

        /// <summary>
        /// Checks the script without running it; Writes lists what the run would produce. A null
        /// file path is sent as "" and a null identity as "".
        /// </summary>
        public static (bool Ok, string? Error, List<string> Writes, WorkflowCheckResult Check)
            Check(Dataset? ds, string text, string? filePath,
                  IReadOnlyDictionary<string, List<string>>? answers = null,
                  nint progress = 0, bool asNew = false, string? identity = null)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowScriptCheckPtr(
                    ds?.Handle ?? IntPtr.Zero, text, filePath ?? "",
                    Dataset.WorkflowAnswersJson(answers), progress,
                    asNew ? 1 : 0, identity ?? ""));
            if (string.IsNullOrEmpty(json))
                return (false, "Run Workflow failed.", new List<string>(), new WorkflowCheckResult());
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowCheckResult>(json, JsonOpts) ?? new WorkflowCheckResult();
                // Ok comes from the engine, but the error is taken from the rendered message when
                // there is one, even on success.
                return (dto.Ok, BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error, dto.Writes, dto);
            }
            catch { return (false, "Run Workflow failed.", new List<string>(), new WorkflowCheckResult()); }
        }

        /// <summary>
        /// Runs the script with the engine as Python's data and analysis source. Each
        /// sample command materialises an in-memory Stratum dataset; cards become returned
        /// UI data. Nothing writes an HTML page or opens a browser window.
        /// </summary>
        public static (bool Ok, string? Error,
                       List<WorkflowRunResult.Card> Cards,
                       Dataset? ResultsTable,
                       List<string> Notes,
                       List<WorkflowRunResult.Chart> Charts,
                       bool TablesAdded,
                       (List<string> Log, string? TextFile) Output) Run(
            Dataset? ds, string text, string? filePath,
            IReadOnlyDictionary<string, List<string>>? answers = null,
            bool asNew = false, string? identity = null)
        {
            var json = StratumNative.TakeString(
                StratumNative.WorkflowScriptRunPtr(ds?.Handle ?? IntPtr.Zero, text, filePath ?? "",
                    out var tablesHandle, Dataset.WorkflowAnswersJson(answers), asNew ? 1 : 0, identity ?? ""));
            // The tables handle comes back through the out parameter even when the JSON is empty
            // or fails to parse, so it is wrapped before any early return; every path then hands
            // it back in ResultsTable rather than dropping it.
            var tables = Dataset.FromWorkflowHandle(tablesHandle);
            // An empty reply still returns the tables handle so it is not lost.
            if (string.IsNullOrEmpty(json))
                return (false, "Run Workflow failed.",
                    new List<WorkflowRunResult.Card>(), tables,
                    new List<string>(), new List<WorkflowRunResult.Chart>(),
                    false, (new List<string>(), null));
            try
            {
                var dto = JsonSerializer.Deserialize<WorkflowRunResult>(json, JsonOpts) ?? new WorkflowRunResult();
                // Files the run asked for are written before Ok is checked, so a failed run still
                // leaves its files on disk; savedAs is only reported back on success.
                var savedAs = WorkflowFiles.Write(dto.Files);
                if (!dto.Ok)
                    return (false, BridgeError.RenderOpMessage(json, Loc.T) ?? dto.Error,
                        dto.Cards, tables, new List<string>(), new List<WorkflowRunResult.Chart>(),
                        false, (new List<string>(), null));
                // Notes, charts, TablesAdded and the log are passed on only when the run
                // succeeded; a failed run keeps its cards but returns these empty.
                return (true, "", dto.Cards, tables, BridgeError.RenderNotes(json, Loc.T), dto.Charts,
                    dto.TablesAdded, (dto.Log, savedAs));
            }
            catch
            {
                return (false, "Run Workflow failed.",
                    new List<WorkflowRunResult.Card>(), tables,
                    new List<string>(), new List<WorkflowRunResult.Chart>(),
                    false, (new List<string>(), null));
            }
        }
    }
}
