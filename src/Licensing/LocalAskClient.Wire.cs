using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using StratumWin.Native;

namespace StratumWin.Licensing;

/// <summary>The local chat service's addresses, probe and request bodies.</summary>
public sealed partial class LocalAskClient
{
    /// <summary>The gate (the local classifier) answers at the chat server's root.</summary>
    private static Uri DeriveGateUri(Uri chat) => new(chat.GetLeftPart(UriPartial.Authority));

    /// <summary>The server questions go to: the embedded runtime's when there is one, else the chat address.</summary>
    private Uri ResolveChat() => Runtime?.OllamaEndpoint ?? _chat;

    /// <summary>The endpoint with <paramref name="path"/> after its own path; the endpoint itself for no path.</summary>
    private static Uri AppendPath(Uri endpoint, string path) =>
        string.IsNullOrEmpty(path) ? endpoint : new Uri(endpoint.AbsoluteUri.TrimEnd('/') + "/" + path.TrimStart('/'));

    private static Uri ChatUri(Uri endpoint) => AppendPath(endpoint, EngineConstants.Ask.ChatPath);

    /// <summary>The model server's own routes: its model list and its model download.</summary>
    private static Uri ModelsUri(Uri endpoint) => AppendPath(endpoint, "api/tags");
    private static Uri PullUri(Uri endpoint) => AppendPath(endpoint, "api/pull");

    /// <summary>Whether the server lists its models within the timeout. A timeout or a refused
    /// connection is false; the caller's own cancellation propagates.</summary>
    private static async Task<bool> Probe(Uri endpoint, double timeoutSeconds, CancellationToken cancel)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancel);
        timeout.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
        try
        {
            using var response = await Http.GetAsync(ModelsUri(endpoint), timeout.Token).ConfigureAwait(false);
            return response.IsSuccessStatusCode;
        }
        catch (OperationCanceledException) when (!cancel.IsCancellationRequested) { return false; }
        catch (HttpRequestException) { return false; }
    }

    /// <summary>Starts the router's host. None ships with this program (see
    /// <see cref="InferenceServiceLauncher"/>), so the router is the model server the person runs.</summary>
    private Task EnsureRouterRunningAsync() => Task.CompletedTask;

    /// <summary>A body for the model server: <paramref name="build"/> gets the bare request for this
    /// client's model (streamed, with this keep-alive) and the writer that serializes it.</summary>
    private string Json(int keepAlive, Func<ChatRequest, BodyWriter, string> build) =>
        build(new ChatRequest(Runtime?.Model ?? EngineConstants.Ask.LocalModel, true, keepAlive), BodyWriter.Instance);

    /// <summary>The bare request naming a model.</summary>
    private sealed record ChatRequest(
        [property: JsonPropertyName("model")] string Model,
        [property: JsonPropertyName("stream")] bool Stream,
        [property: JsonPropertyName("keep_alive")] int KeepAlive);

    /// <summary>One line of a model download's progress.</summary>
    private sealed record PullLine(
        [property: JsonPropertyName("status")] string? Status,
        [property: JsonPropertyName("error")] string? Error);

    /// <summary>Asks the server to release a model after <c>KeepAlive</c> seconds (0: now).</summary>
    private sealed record OllamaUnloadRequest(
        [property: JsonPropertyName("model")] string Model,
        [property: JsonPropertyName("keep_alive")] int KeepAlive);

    /// <summary>Serializes a body with its type's contract.</summary>
    private sealed class BodyWriter
    {
        public static readonly BodyWriter Instance = new();
        public string Serialize<T>(T value, JsonTypeInfo<T> info) => JsonSerializer.Serialize(value, info);
    }

    /// <summary>The contracts of the bodies above.</summary>
    private sealed class AppJsonContext
    {
        private static readonly JsonSerializerOptions Options = new() { TypeInfoResolver = new DefaultJsonTypeInfoResolver() };
        public static readonly AppJsonContext Default = new();
        public JsonTypeInfo<ChatRequest> ChatRequest => Info<ChatRequest>();
        public JsonTypeInfo<PullLine> PullLine => Info<PullLine>();
        public JsonTypeInfo<OllamaUnloadRequest> OllamaUnloadRequest => Info<OllamaUnloadRequest>();
        private static JsonTypeInfo<T> Info<T>() => (JsonTypeInfo<T>)Options.GetTypeInfo(typeof(T));
    }
}
