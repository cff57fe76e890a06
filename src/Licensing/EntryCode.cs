using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;
using System.IO;
using System.Net.Http;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Security.Cryptography;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.UI;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace StratumWin.Licensing
{
    /// <summary>One honored key carried by the license. Edition is absent
    /// only when the account page published an edition this client does not
    /// know; that key stays pending under the activation gate.</summary>
    public sealed class AccountKey
    {
        public string LicenseKey { get; set; } = string.Empty;
        public LicenseEdition? Edition { get; set; }
        public LicenseStatus? Status { get; set; }
        public DateTime? UpdatesUntil { get; set; }
        public bool? Purchased { get; set; }

        /// <summary>A paid key when one is held, otherwise any key the
        /// account holds: a trial is activatable too.</summary>
        public static AccountKey Activatable(IEnumerable<AccountKey> keys)
        {
            // Only keys with Purchased true are kept. With none, the result is null.
            var list = keys.Where(k => k.Purchased == true).ToList();
            return list.FirstOrDefault(k => k.Purchased == true) ?? list.FirstOrDefault();
        }
    }

    /// <summary>
    /// A claim that resolved to keys, or, with Ok false, a failure the
    /// caller can classify: Error.Error carries the code, Error.Kind names
    /// the branch. Error.UnknownEdition means keys were honored but one
    /// edition is unrecognized (Error.Edition), which is not a failed
    /// claim: the recognized keys stay usable; only upgrading to that
    /// unknown edition is blocked.
    /// </summary>
    public sealed class ClaimKeyResponse
    {
        public bool Ok { get; set; }
        public List<AccountKey>? Keys { get; set; }
        public BackendErrorBody? Error { get; set; }
    }

    /// <summary>
    /// Talks to a local chat service (Ollama) that serves a fixed model.
    /// </summary>
    public sealed partial class LocalAskClient : ILocalAskProvider
    {
        // Resolved from EngineConstants.Ask (the engine's "local ask" constants).
        private Uri _chat;
        private Uri _gate;
        private string? _availability;
        // When the start of the embedded runtime was asked for, so the
        // question does not repeat for every ask. Guarded by _routerLock.
        private DateTime? _routerAsked;
        // Embedded runtime, undecided; null makes
        // the chat URL supplier the entry: a custom address or the loopback.
        public LocalAskRuntime? Runtime { get; }

        // The ask exchange log; null disables logging. FromPreferences
        // assigns the per-user directory when "ask stratum log" is on.
        public string? LogDirectory { get; set; }

        // Where the ask exchange log goes; one place for every caller.
        public static string DefaultLogDirectory => AskExchangeLog.DefaultDirectory;

        private void Log(string path, Uri endpoint, string question, string? reply, int status, double ms)
            => AskExchangeLog.Write(LogDirectory, path, endpoint.ToString(), question, reply, status, ms);

        private readonly object _routerLock = new object();

        /// <summary>
        /// One client is shared by every instance. Its 120 second timeout bounds each request
        /// until its reply is read; a pull's streamed body is read outside it.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(120),
        };

        public LocalAskClient(string? chatUrl)
        {
            // A null or blank chat URL selects the default local chat URL. A malformed one throws
            // from the Uri constructor.
            var url = (chatUrl ?? "").Trim();
            var resolved = string.IsNullOrEmpty(url) ? EngineConstants.Ask.LocalChatURL : url;
            _chat = new Uri(resolved);
            _gate = DeriveGateUri(_chat);
            Runtime = null;
        }

        public LocalAskClient(LocalAskRuntime runtime)
        {
            Runtime = runtime;
            _chat = new Uri(EngineConstants.Ask.LocalChatURL);
            _gate = DeriveGateUri(_chat);
        }

        // An explicit chat URL wins; otherwise the embedded runtime is used,
        // the shared one when none is given.
        public static LocalAskClient FromPreferences(StratumWin.Model.Preferences prefs, LocalAskRuntime? runtime = null)
        {
            var chatText = (prefs.AskStratumLocalChatURL ?? "").Trim();
            // A non-blank chat URL in preferences always wins over any runtime that was passed in.
            var client = chatText.Length > 0
                ? new LocalAskClient(chatText)
                : new LocalAskClient(runtime ?? LocalAskRuntime.Shared);
            // Turning the log off here also clears the shared exchange-store directory for every
            // caller.
            client.LogDirectory = prefs.AskStratumLocalLog ? DefaultLogDirectory : null;
            // The same directory gates the exchange store log.
            AskExchangeLog.Directory = client.LogDirectory;
            return client;
        }

        /// <summary>
        /// True only when the logged-out path may send: an embedded runtime
        /// that is running, or the runtime's loopback chat endpoint already
        /// answers. Never downloads, and never reinstalls.
        /// </summary>
        public async Task<bool> IsAvailableAsync()
            => string.IsNullOrEmpty(await AvailabilityAsync().ConfigureAwait(false));

        /// <summary>
        /// Why the logged-out path may not send, or "" when it may. Distinguishes
        /// the three states the user should see: the embedded runtime has not
        /// been prepared, a runtime is configured but not reachable, and a
        /// custom endpoint is not reachable.
        /// </summary>
        public async Task<string> AvailabilityAsync()
        {
            var runtime = Runtime;
            if (runtime != null)
            {
                // A running embedded runtime is ready without a network probe.
                if (runtime.IsRunning) return "";
                // Prepared but not started: ask once before bringing it up.
                if (await Probe(runtime.OllamaEndpoint, EngineConstants.Ask.AvailabilityTimeoutSeconds, CancellationToken.None).ConfigureAwait(false))
                    return "";
                return EngineConstants.Ask.NotRunningYetMessage;
            }
            // Auto-host: a loopback chat endpoint with no service answering it
            // is the foreground service not started yet. Ask once to start it,
            // then call it ready: the chat connects once the service is up.
            if (_chat.Host == "127.0.0.1" && _chat.Port != StratumWin.Native.InferenceService.Port
                && StratumWin.Native.InferenceServiceLauncher.HostsExecutable())
            {
                bool asked;
                // Only whether the prompt was shown matters here. The timestamp itself is not
                // read.
                lock (_routerLock) asked = _routerAsked != null;
                // The user is prompted at most once per client. A decline records the ask and
                // returns the not-started message. Every later call skips the prompt and reports
                // ready.
                if (!asked
                    && !await RuntimeSetup.ConfirmAsync("The embedded AI runtime in Stratum is not running yet. Start it for Ask Stratum, continue also, and also sign in to your Stratum account?", "Start AI Runtime").ConfigureAwait(false))
                {
                    MarkRouterAsked();
                    return EngineConstants.Ask.AutoHostNotStartedMessage;
                }
                MarkRouterAsked();
                return "";
            }
            var endpoint = ResolveChat();
            if (await Probe(endpoint, EngineConstants.Ask.AvailabilityTimeoutSeconds, CancellationToken.None).ConfigureAwait(false))
                return "";
            return RuntimeSetup.NotRunningMessage;
        }

        /// <summary>Clears the cached availability so the next check re-probes.
        /// Used after installing or removing the runtime.</summary>
        public void ForgetAvailability() => _availability = null;

        /// <summary>Makes the current user consent and asks the local runtime
        /// to unload this model. Safe to call when nothing is loaded.</summary>
        public async Task<bool> RemoveAsync()
        {
            // Declining throws instead of returning false. Callers must catch
            // InvalidOperationException to tell refusal from failure.
            if (!await RuntimeSetup.ConfirmAsync("On your computer, remove the local language model from memory in Ask Stratum and continue? This asks the local AI runtime to unload the model.", "Remove Local Model").ConfigureAwait(false))
                throw new InvalidOperationException("Removal was not consented by the user.");
            var endpoint = ResolveChat();
            int? active = null;
            if (StratumWin.Native.InferenceServiceLauncher.HostsExecutable())
            {
                // A failing active-model query is logged and rethrown, so removal stops before any
                // unload.
                try { active = StratumWin.Native.InferenceServiceLauncher.ActiveModel(); }
                catch (Exception ex) { AppLog.Write($"active.model.query.failed endpoint={endpoint.ToString() ?? ""} {ex}"); throw; }
                // This returns true without any request only when the service runs and reports no
                // active model. If it is stopped, the unload is still sent.
                if (StratumWin.Native.InferenceServiceLauncher.IsRunning && active == null)
                {
                    // Service running, nothing loaded.
                    AppLog.Write($"local.model.remove.nomodel endpoint={endpoint.ToString() ?? ""}");
                    return true;
                }
            }
            return await RemoveViaUnloadAsync(endpoint, active, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>Pulls the logged-out model if it is not already present, reporting
        /// file progress. Returns "Ready" when usable, otherwise a failure message.</summary>
        public async Task<string> PullAsync(IProgress<string>? progress, CancellationToken cancel)
        {
            // Progress callbacks arrive on worker threads. Marshal them to
            // the dispatcher so callers can touch UI elements safely.
            void Report(string text)
            {
                if (progress == null) return;
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                // Without a live dispatcher, for example during shutdown, the report runs on the
                // calling thread.
                if (dispatcher != null && !dispatcher.HasShutdownStarted) dispatcher.BeginInvoke(() => progress.Report(text));
                else progress.Report(text);
            }
            if (Runtime is LocalAskRuntime runtime)
            {
                // At its first start the embedded runtime downloads the
                // pinned models. Poll the pull status, whose model
                // field names the download in progress; once the models are
                // on disk keep waiting for the loopback to serve.
                bool fileReported = false;
                var wait = new Stopwatch();
                var downloadingAnnounced = false;
                // This loop ends only when the runtime's endpoint answers a probe. Cancellation
                // surfaces as OperationCanceledException from the checks and delays; it does not
                // end in a message.
                while (!await Probe(runtime.OllamaEndpoint, 30, cancel).ConfigureAwait(false))
                {
                    cancel.ThrowIfCancellationRequested();
                    StratumResult<string?>? status;
                    try { status = StratumWin.Native.InferenceServiceLauncher.PullStatus(); }
                    catch (Exception ex) { AppLog.Write($"file.pull.status.failed model={runtime.Model} {ex}"); throw; }
                    string? detail = status is StratumResult<string?>.Failure failure ? failure.Detail : null;
                    // A failure with a blank detail is read as "no backend answering". A failure
                    // that carries a detail is treated as a running backend that reported a
                    // problem, and polling goes on.
                    bool backendAbsent = status is StratumResult<string?>.Failure && string.IsNullOrWhiteSpace(detail);
                    if (backendAbsent)
                    {
                        wait.Restart();
                        // The retry window is the longer of the pull and gate timeouts. For
                        // example, timeouts of 600 and 30 seconds give a 600 second window,
                        // measured from the Restart above, so a later absent phase gets a fresh
                        // window.
                        while (wait.Elapsed.TotalSeconds <= Math.Max(EngineConstants.Ask.PullTimeoutSeconds, EngineConstants.Ask.GateTimeoutSeconds))
                        {
                            await Task.Delay(EngineConstants.Ask.PullProgressPollMilliseconds, cancel).ConfigureAwait(false);
                            try
                            {
                                status = StratumWin.Native.InferenceServiceLauncher.PullStatus();
                                if (status is StratumResult<string?>.Failure retryFailure) detail = retryFailure.Detail;
                            }
                            catch (Exception ex)
                            {
                                // A throwing status query inside the retry window is logged and
                                // counted as still absent. Only the elapsed window ends this loop.
                                AppLog.Write($"file.pull.status.retry.failed model={runtime.Model} waited_ms={wait.Elapsed.TotalMilliseconds:0} {ex}");
                                continue;
                            }
                            backendAbsent = status is StratumResult<string?>.Failure && string.IsNullOrWhiteSpace(detail);
                            if (!backendAbsent)
                            {
                                // Once the backend answers, the embedded runtime is recorded as
                                // asked, so AvailabilityAsync will not prompt to start it again.
                                MarkRouterAsked();
                                break;
                            }
                        }
                        // The whole window passed with no backend answering, so the pull gives up
                        // with the not-running message instead of polling forever.
                        if (backendAbsent) return RuntimeSetup.NotRunningMessage;
                    }
                    // Only a non-blank status value is shown. After the first file report, the
                    // generic runtime announcement is never sent, so it cannot overwrite real
                    // progress.
                    if (status is StratumResult<string?>.Success success && success.Value.Trim().Length > 0)
                    {
                        Report(success.Value); fileReported = true;
                    }
                    else if (!fileReported && !downloadingAnnounced)
                    {
                        // No file progress yet (the loopback comes up first); say which download is running.
                        downloadingAnnounced = true;
                        Report(RuntimeSetup.AiRuntimeProgressMessage);
                    }
                    await Task.Delay(EngineConstants.Ask.PullProgressPollMilliseconds, cancel).ConfigureAwait(false);
                }
                return EngineConstants.Ask.ReadyMessage;
            }
            var endpoint = ResolveChat();
            bool supportsPull = true;
            var check = new HttpRequestMessage(HttpMethod.Get, ModelsUri(endpoint));
            // ResponseContentRead buffers the whole reply. The 120 second client timeout therefore
            // covers the full transfer.
            using var checkResponse = await Http.SendAsync(check, HttpCompletionOption.ResponseContentRead, cancel).ConfigureAwait(false);
            supportsPull = checkResponse.IsSuccessStatusCode;
            if (supportsPull)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, PullUri(endpoint));
                request.Content = new StringContent(Json(0, (st, en) => en.Serialize(st, AppJsonContext.Default.ChatRequest)), Encoding.UTF8, "application/json");
                // The pull stream is read line by line as the server sends it, so progress lines
                // are reported while the download runs.
                using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) return RuntimeSetup.NotRunningMessage;
                using var body = await response.Content.ReadAsStreamAsync(cancel).ConfigureAwait(false);
                using var reader = new StreamReader(body);
                string? line;
                while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    cancel.ThrowIfCancellationRequested();
                    if (line.Length == 0) continue;
                    var pull = JsonSerializer.Deserialize(line, AppJsonContext.Default.PullLine);
                    // An error line ends the pull with that message, even if earlier lines
                    // reported progress.
                    if (!string.IsNullOrEmpty(pull?.Error)) return $"Model setup failed: {pull.Error}";
                    if (!string.IsNullOrEmpty(pull?.Status)) Report(pull.Status!);
                    // Only a "success" status ends here as ready. A stream that ends without one
                    // falls through to the status query and the unload below.
                    if (pull?.Status == "success") return EngineConstants.Ask.ReadyMessage;
                }
            }
            // This is reached when the models check failed or the pull stream had no success line.
            // A native status failure with no detail means no backend.
            StratumWin.Native.StratumResult<string?> pullStatus;
            try { pullStatus = StratumWin.Native.InferenceServiceLauncher.PullStatus(); }
            catch (Exception ex) { AppLog.Write($"file.pull.status.failed model={EngineConstants.Ask.LocalModel} {ex}"); throw; }
            string? statusDetail = pullStatus is StratumWin.Native.StratumResult<string?>.Failure statusFailure ? statusFailure.Detail : null;
            if (pullStatus is StratumWin.Native.StratumResult<string?>.Failure && string.IsNullOrWhiteSpace(statusDetail)) return RuntimeSetup.NotRunningMessage;
            if (pullStatus is StratumWin.Native.StratumResult<string?>.Success pulled && pulled.Value.Trim().Length > 0)
                Report(pulled.Value);
            // The result of the unload is discarded. This path always reports the
            // unloaded-after-prepare message unless the unload throws.
            _ = await RemoveViaUnloadAsync(endpoint, null, cancel).ConfigureAwait(false);
            return EngineConstants.Ask.UnloadedAfterPrepareMessage;
        }

        private async Task<bool> RemoveViaUnloadAsync(Uri endpoint, int? activeModel, CancellationToken cancel)
        {
            // Ask the service to release the model by setting the keep-alive to 0.
            // Failures here must not be silently swallowed; log and propagate.
            try
            {
                var unload = new HttpRequestMessage(HttpMethod.Post, ChatUri(endpoint));
                var idleModel = activeModel.HasValue ? StratumWin.Native.InferenceService.ModelSize(activeModel.Value) : null;
                // A keep-alive of 0 asks the service to drop the model now. The name comes from
                // the active model's size when known, otherwise from the fixed local model.
                unload.Content = new StringContent(Json(0, (_, e) => e.Serialize(new OllamaUnloadRequest(Model: idleModel ?? EngineConstants.Ask.LocalModel, KeepAlive: 0), AppJsonContext.Default.OllamaUnloadRequest)), Encoding.UTF8, "application/json");
                using var response = await Http.SendAsync(unload, HttpCompletionOption.ResponseContentRead, cancel).ConfigureAwait(false);
                // 404 means the service has no such model to release. It is reported as false, not
                // as an error.
                if (response.StatusCode == HttpStatusCode.NotFound) return false;
                if (!response.IsSuccessStatusCode) throw new StratumException(StratumError.ServiceProcessExited, $"The model release command returned {response.StatusCode}.");
            }
            catch (Exception ex) { if (ex is not OperationCanceledException) AppLog.Write($"model.release.failed endpoint={endpoint.ToString() ?? ""} {ex}"); throw; }
            return true;
        }

        private void MarkRouterAsked()
        {
            lock (_routerLock)
            {
                // UTC is used, but only whether the field is set is checked.
                _routerAsked = DateTime.UtcNow;
            }
        }

        public async Task<string> RouteAsync(string requestJson)
        {
            // The stratum/ model is the local router; it needs the shared
            // runtime started before it can answer.
            try
            {
                using var doc = JsonDocument.Parse(requestJson);
                if (doc.RootElement.TryGetProperty(EngineConstants.Ask.JsonModelKey, out var model) &&
                    model.ValueKind == JsonValueKind.String &&
                    (model.GetString()?.Equals(EngineConstants.Ask.StratumModelTag, StringComparison.OrdinalIgnoreCase) ?? false))
                {
                    var runtime = Runtime;
                    if (runtime != null && !runtime.IsRunning)
                        await EnsureRouterRunningAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                if (ex is not OperationCanceledException)
                    AppLog.Write($"ollama.router.check.failed {ex}");
            }
            // Routing goes ahead even when the router check above failed. That failure is only
            // logged.
            var responseText = await StratumWin.InferenceRouting.PostJsonAsync(EngineConstants.Endpoints.OllamaRouterRoute, requestJson).ConfigureAwait(false);
            var trimmed = (responseText ?? "").TrimStart();
            // A reply that is not a JSON object, including null or empty, is returned as "".
            if (!trimmed.StartsWith("{", StringComparison.Ordinal)) return "";
            try
            {
                // The router answers with an explicit no-answer reason;
                // other envelopes fall through unchanged.
                using var replyDoc = JsonDocument.Parse(responseText);
                // Only the exact no-inference reason, compared case-sensitively, is turned into
                // "". Any other reason is passed through.
                if (replyDoc.RootElement.TryGetProperty(EngineConstants.Ask.JsonReasonKey, out var reason) &&
                    reason.ValueKind == JsonValueKind.String &&
                    string.Equals(reason.GetString(), EngineConstants.Ask.NoInferenceReason, StringComparison.Ordinal))
                    return "";
            }
            catch (Exception ex)
            {
                if (ex is not OperationCanceledException)
                    AppLog.Write($"ollama.router.parse.failed {ex}");
            }
            return responseText ?? "";
        }

        // An ask decision for a free-form question: the body comes from the
        // native AskQuestions core. Null when there is no body or the local
        // ask service is not reachable at all; otherwise the verdict.
        public System.Threading.Tasks.Task<string?> GateAsync(string requestJson)
        {
            var body = AskQuestions.GateBody(requestJson);
            // A null gate body returns null without a request or a log entry.
            return body == null
                ? System.Threading.Tasks.Task.FromResult<string?>(null)
                : PostJsonAsync(EngineConstants.Ask.ClassifyPath, _gate, body);
        }

        // Post a JSON string to the local ask service; null when it is not
        // reachable at all.
        private async Task<string?> PostJsonAsync(string path, Uri endpoint, string body)
        {
            var started = DateTime.UtcNow;
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Post, AppendPath(endpoint, path));
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseContentRead)
                    .ConfigureAwait(false);
                // A non-success status yields a null reply, but the exchange is still logged with
                // its real status code.
                var reply = response.IsSuccessStatusCode
                    ? await response.Content.ReadAsStringAsync().ConfigureAwait(false)
                    : null;
                Log(path, endpoint, body, reply, (int)response.StatusCode, (DateTime.UtcNow - started).TotalMilliseconds);
                return reply;
            }
            catch (Exception ex)
            {
                // Cancellation propagates. Any other failure returns null and is logged with
                // status 0 and the reply "error".
                if (ex is OperationCanceledException) throw;
                AppLog
                    .Write($"ask.post.failed path={path} endpoint={endpoint.ToString() ?? ""} {ex.GetType().Name}");
                Log(path, endpoint, body, "error", 0, (DateTime.UtcNow - started).TotalMilliseconds);
                return null;
            }
        }

        public Task<string?> NameStackAsync(string body)
            => PostJsonAsync(EngineConstants.Ask.ChatPath, _chat, body);
    }
}
