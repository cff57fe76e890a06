/*
 * Exercises the Ask rules as plain functions and one live exchange. AskAnswererFlow turns a native
 * decision, the provider name and whether a local answerer runs into a route or a refusal token,
 * and reads the local answerer's JSON reply. AskExchangeLog writes one JSON line per exchange, and
 * CloudExchangeRequest keeps only a model listing. The last test runs an HttpListener on a free
 * loopback port that answers 404 to everything, and checks what the local client asks before it
 * gives up. AskExchangeLog.Directory is static state shared across tests, so the log test puts it
 * back to null in its finally block.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using Xunit;
using Decision = StratumWin.Native.AskAnswererNative.Decision;
using Route = StratumWin.Model.AskAnswererFlow.Route;

namespace StratumWin.Tests;

/// <summary>The Ask rules under the panel: the route a decision takes and its refusals, the engine's
/// local decision, the exchange log, Guide Me's seed, and the local client against a model server.</summary>
public class AskTests
{
    /// <summary>
    /// Builds a Send decision in which only the via route varies, so each RouteOf case below
    /// differs only by via, provider and local presence.
    /// </summary>
    static Decision Send(string via) => new(Decision.Send, via, "", true, null);

    [Fact]
    public void RouteOf_AsksConsentRefusesOrPicksTheAnswerer()
    {
        // AskConsent goes to the consent step and carries no refusal token.
        Assert.Equal((Route.Consent, null), AskAnswererFlow.RouteOf(new(Decision.AskConsent, null, "", false, null), "stratum", true));
        // A decision that sends nothing is refused with its reason, or "not entitled" when it gives none.
        Assert.Equal((Route.Refused, "daily_cap"), AskAnswererFlow.RouteOf(new(Decision.Unavailable, null, "daily_cap", false, null), "stratum", true));
        Assert.Equal((Route.Refused, "not_entitled"), AskAnswererFlow.RouteOf(new(Decision.Unavailable, null, "", false, null), "stratum", true));
        // Through the local answerer only when one is present.
        Assert.Equal((Route.Local, null), AskAnswererFlow.RouteOf(Send(Decision.ViaLocal), "stratum", true));
        // The same ViaLocal decision without a running local answerer is refused with
        // local_not_running instead of taking another route.
        Assert.Equal((Route.Refused, "local_not_running"), AskAnswererFlow.RouteOf(Send(Decision.ViaLocal), "stratum", false));
        Assert.Equal((Route.OwnKey, null), AskAnswererFlow.RouteOf(Send("own_key"), "stratum", true));
        // With no via, the provider name decides: "stratum" routes to Stratum even with no local
        // answerer, and "ollama" routes to Provider.
        Assert.Equal((Route.Stratum, null), AskAnswererFlow.RouteOf(Send(null), "stratum", false));
        Assert.Equal((Route.Provider, null), AskAnswererFlow.RouteOf(Send(null), "ollama", false));
    }

    [Fact]
    public void Refusals_ReadTheirSnakeCaseTokens()
    {
        Assert.Equal("not_reached", AskAnswererFlow.RefusalToken(AskGateCode.NotReached));
        Assert.Equal(AskGateCode.UnusablePlan, AskAnswererFlow.RefusalOf("unusable_plan"));
        // Every enum value must round-trip through its token, so a new AskGateCode needs a
        // matching token.
        foreach (var code in Enum.GetValues<AskGateCode>())
            Assert.Equal(code, AskAnswererFlow.RefusalOf(AskAnswererFlow.RefusalToken(code)));
        // Tokens must match exactly: the enum's own PascalCase name is not a token and falls to
        // UnknownGate, while a null token gives null.
        Assert.Equal(AskGateCode.UnknownGate, AskAnswererFlow.RefusalOf("NotReached"));
        Assert.Null(AskAnswererFlow.RefusalOf(null));
    }

    [Fact]
    public void LocalDecision_ReadsThePlanTheTextAndTheError()
    {
        // A create object comes back as its JSON text beside answerText, and the error slot stays
        // null when err is absent.
        Assert.Equal(("{\"analysis\":\"t\"}", "Done.", null),
            AskAnswererFlow.LocalDecision("{\"create\":{\"analysis\":\"t\"},\"answerText\":\"Done.\"}"));
        // A create that is a string comes back as the bare string, and err fills the third slot
        // even when a plan is present.
        Assert.Equal(("plan", null, "refused"), AskAnswererFlow.LocalDecision("{\"create\":\"plan\",\"err\":\"refused\"}"));
        // The model and core shapes hold none of the three; nor does anything unreadable.
        Assert.Equal((null, null, null), AskAnswererFlow.LocalDecision("{\"model\":true}"));
        Assert.Equal((null, null, null), AskAnswererFlow.LocalDecision("[1]"));
        Assert.Equal((null, null, null), AskAnswererFlow.LocalDecision("not json"));
    }

    [Fact]
    public void ExchangeLog_AppendsOneLinePerExchangeAndStaysOffWithoutADirectory()
    {
        // A fresh directory for each run keeps the single-file assertion below from seeing other
        // runs' logs.
        var dir = Path.Combine(Path.GetTempPath(), "stratum-ask-" + Guid.NewGuid().ToString("N"));
        try
        {
            // A null directory writes nothing, which is why only two lines reach the file.
            AskExchangeLog.Write(null, "chat", "http://local.example/api/chat", "{}", "{}", 200, 5);
            // The null reply is logged as JSON null, and 12.4 ms is read back below as a whole 12.
            AskExchangeLog.Write(dir, "chat", "http://local.example/api/chat", "{\"q\":1}", null, 0, 12.4);
            // Cloud takes no directory argument and reads this static setting instead.
            AskExchangeLog.Directory = dir;
            // A cloud exchange is timed in seconds and logged in milliseconds.
            AskExchangeLog.Cloud("ask", "https://provider.example/v1", "{\"q\":2}", "{\"a\":2}", 200, 1.5);
            // Both writes must land in the same file; Single throws if the log split them.
            var lines = File.ReadAllLines(Directory.GetFiles(dir).Single());
            Assert.Equal(2, lines.Length);
            using var first = JsonDocument.Parse(lines[0]);
            Assert.Equal("chat", first.RootElement.GetProperty("what").GetString());
            Assert.Equal("{\"q\":1}", first.RootElement.GetProperty("request").GetString());
            Assert.Equal(JsonValueKind.Null, first.RootElement.GetProperty("reply").ValueKind);
            Assert.Equal(12, first.RootElement.GetProperty("ms").GetDouble());
            using var second = JsonDocument.Parse(lines[1]);
            Assert.Equal(200, second.RootElement.GetProperty("status").GetInt32());
            Assert.Equal(1500, second.RootElement.GetProperty("ms").GetDouble());
        }
        finally
        {
            AskExchangeLog.Directory = null;
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ListedTagsText_KeepsOnlyAModelListing()
    {
        var listing = "{\"models\":[{\"name\":\"m:1b\"}]}";
        // A body holding a models array comes back unchanged as text, while an error object or a
        // non-JSON body gives null.
        Assert.Equal(listing, CloudExchangeRequest.ListedTagsText(Encoding.UTF8.GetBytes(listing)));
        Assert.Null(CloudExchangeRequest.ListedTagsText(Encoding.UTF8.GetBytes("{\"error\":\"no\"}")));
        Assert.Null(CloudExchangeRequest.ListedTagsText(Encoding.UTF8.GetBytes("<html>")));
    }

    [Fact]
    public async Task Pull_OnAServerWithoutAModelList_StopsNotRunningAfterAskingForTheListAtTheGivenAddress()
    {
        int port;
        // Port 0 lets the operating system choose a free port, which is released at once so the
        // HttpListener can bind it.
        using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        var seen = new List<string>();
        // Answers every request with 404 and records its method and path; GetContextAsync throws
        // once the listener stops, which ends the loop.
        var serving = Task.Run(async () =>
        {
            while (server.IsListening)
            {
                HttpListenerContext context;
                try { context = await server.GetContextAsync(); }
                catch (Exception) { return; }
                // The test thread also reads seen, so both sides take the lock.
                lock (seen) seen.Add(context.Request.HttpMethod + " " + context.Request.Url!.AbsolutePath);
                context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });

        // The preference the program reads points the client at this listener (Preferences' initialisers
        // read the engine, so only that setting is set). A chat address with a path of its own: the model
        // server's routes follow it.
        var prefs = (Preferences)RuntimeHelpers.GetUninitializedObject(typeof(Preferences));
        prefs.AskStratumLocalChatURL = server.Prefixes.Single() + "local";
        var client = LocalAskClient.FromPreferences(prefs);
        var reports = new List<string>();
        // Progress reports are collected but never asserted.
        var result = await client.PullAsync(new Progress<string>(reports.Add), CancellationToken.None);

        Assert.Equal(RuntimeSetup.NotRunningMessage, result);
        // A 404 on the tag listing ends the pull at once: exactly one GET, to /local/api/tags, and
        // no pull request after it.
        lock (seen) Assert.Equal(["GET /local/api/tags"], seen);
        // Stopping the listener makes the pending GetContextAsync throw, so the serving task
        // returns and can be awaited.
        server.Stop();
        await serving;
    }
}
