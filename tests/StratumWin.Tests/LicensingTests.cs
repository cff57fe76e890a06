/*
 * Tests LicenseManager's combined licence rules on fixed inputs and against a throwaway local HTTP
 * server. The constructor points the cache, install-flag and credential stores at a per-instance
 * temporary directory, and Dispose clears those static overrides again, so the two must always
 * pair. StandingFrom turns the key lookup, the cached validation time, a verified entitlement and
 * any provisional record into a gate, and the Stand helper varies just those inputs. Unlocks,
 * entitlement verification, the code-signing guard and the billing rules are checked on their own.
 * The last test drives real requests at a server that always refuses.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using StratumWin.Licensing;
using StratumWin.Model;
using Xunit;
using Standing = StratumWin.Licensing.LicenseManager.Standing;

namespace StratumWin.Tests;

/// <summary>The licence rules as LicenseManager joins them, and a licence server that refuses.</summary>
public class LicensingTests : IDisposable
{
    static readonly DateTime Now = new(2026, 6, 1, 12, 0, 0, DateTimeKind.Utc);
    static readonly TimeSpan Grace = TimeSpan.FromDays(14);
    const string Machine = "machine-a";

    readonly string _dir = Path.Combine(Path.GetTempPath(), "stratum-licensing-" + Guid.NewGuid().ToString("N"));

    public LicensingTests()
    {
        LicenseCache.DirectoryOverride = _dir;
        InstallFlags.DirectoryOverride = _dir;
        LicenseCredentialStore.DirectoryOverride = _dir;
    }

    public void Dispose()
    {
        LicenseCache.DirectoryOverride = null;
        InstallFlags.DirectoryOverride = null;
        LicenseCredentialStore.DirectoryOverride = null;
        // Directory.Delete throws an IOException, or its DirectoryNotFoundException subclass, when
        // the directory was never created or is still in use. Ignoring it keeps cleanup from
        // failing a test.
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }

    static Entitlement Held(LicenseEdition edition, DateTime? expires, string type = "perpetual", bool eula = true) => new()
    {
        LicenseId = "lic-1", MachineFingerprint = Machine, Edition = edition, Features = ["charts"],
        LicenseType = type, ExpiresAt = expires, MachineActivated = true, LicenseStatus = LicenseStatus.Active,
        EulaAccepted = eula,
    };

    /// <summary>
    /// The fixed now, the 14-day grace and a null build release are passed every time, so only the
    /// entitlement, the last validation, the key state and the provisional record vary.
    /// </summary>
    static Standing Stand(Entitlement verified, DateTime? validatedAt,
        LicenseCredentialStore.KeyLookupState key = LicenseCredentialStore.KeyLookupState.Found,
        ProvisionalTrialStore.Record provisional = null) =>
        LicenseManager.StandingFrom(key, new LicenseCache { LastValidatedAt = validatedAt }, verified, provisional,
            Now, Grace, buildReleased: null);

    [Fact]
    public void EndedTrial_FallsBackToExplore_WhileAnEndedLicenceIsBlocked()
    {
        // Both expired a day ago and were validated an hour ago. The trial edition falls back to
        // Exploring and reports TrialEnded, while Standard is blocked as Expired.
        var serverTrial = Stand(Held(LicenseEdition.Trial, Now.AddDays(-1), "trial"), Now.AddHours(-1));
        Assert.Equal(LicenseGate.GateKind.Exploring, serverTrial.Gate.Kind);
        Assert.True(serverTrial.TrialEnded);
        var licence = Stand(Held(LicenseEdition.Standard, Now.AddDays(-1)), Now.AddHours(-1));
        Assert.Equal(LicenseBlock.BlockKind.Expired, licence.Gate.Block!.Kind);

        // A provisional trial whose lapse was noted stays ended.
        var noted = Stand(null, null, LicenseCredentialStore.KeyLookupState.Absent,
            new ProvisionalTrialStore.Record(Now.AddHours(-1), null, LapseNoted: true));
        Assert.Equal(LicenseGate.GateKind.Exploring, noted.Gate.Kind);
        Assert.True(noted.TrialEnded);
        // With the key absent and no provisional record, nothing has started, so activation is
        // asked for.
        Assert.Equal(LicenseGate.GateKind.NeedsActivation,
            Stand(null, null, LicenseCredentialStore.KeyLookupState.Absent).Gate.Kind);
    }

    [Fact]
    public void Cache_StandsOnlyWithinItsGrace_AndOnlyWithAVerifiedEntitlement()
    {
        // The entitlement is unexpired but has no EULA. A cache that stands therefore reaches
        // NeedsEula, not Licensed, which sets it apart from the Checking result.
        var held = Held(LicenseEdition.Pro, Now.AddDays(300), eula: false);
        // Within the grace the cache stands (here up to the EULA, which is still owed).
        Assert.Equal(LicenseGate.GateKind.NeedsEula, Stand(held, Now.AddDays(-13)).Gate.Kind);
        // Past the grace, never validated, validated "in the future" (the clock went back), or with
        // no verified entitlement: the server must be asked.
        Assert.Equal(LicenseGate.GateKind.Checking, Stand(held, Now.AddDays(-15)).Gate.Kind);
        Assert.Equal(LicenseGate.GateKind.Checking, Stand(held, null).Gate.Kind);
        Assert.Equal(LicenseGate.GateKind.Checking, Stand(held, Now.AddDays(1)).Gate.Kind);
        Assert.Equal(LicenseGate.GateKind.Checking, Stand(null, Now.AddDays(-1)).Gate.Kind);
        // An unreadable key blocks the gate even when a fresh cache and a verified entitlement
        // would otherwise stand.
        Assert.Equal(LicenseBlock.BlockKind.CredentialUnreadable,
            Stand(held, Now.AddDays(-1), LicenseCredentialStore.KeyLookupState.Unreadable).Gate.Block!.Kind);
    }

    [Fact]
    public void Entitlement_VerifiesOnlyWithItsSignatureKeyAndMachine()
    {
        // Only signer's public key is registered, under k1, so other plays a wrong signer that
        // uses a known key id.
        var signer = new Ed25519PrivateKeyParameters(new SecureRandom());
        var other = new Ed25519PrivateKeyParameters(new SecureRandom());
        var keys = new Dictionary<string, Ed25519PublicKeyParameters> { ["k1"] = signer.GeneratePublicKey() };
        const string body = """{"machine_fingerprint":"machine-a","license_id":"lic-1","edition":"pro","features":["charts"],"machine_activated":true,"eula_accepted":true}""";
        // Signs the canonical bytes of body rather than its written text. It then wraps the
        // entitlement, the Base64 signature and the key id into the envelope JSON that the
        // deserializer reads.
        SignedEntitlement Envelope(Ed25519PrivateKeyParameters key, string kid)
        {
            var canonical = LicensingJson.Canonicalize(JsonDocument.Parse(body).RootElement);
            var s = new Ed25519Signer();
            s.Init(true, key);
            s.BlockUpdate(canonical, 0, canonical.Length);
            var json = $$"""{"entitlement":{{body}},"signature_b64":"{{Convert.ToBase64String(s.GenerateSignature())}}","key_id":"{{kid}}"}""";
            return JsonSerializer.Deserialize<SignedEntitlement>(json, LicensingJson.Options)!;
        }

        var good = Envelope(signer, "k1");
        // The envelope verifies only for the machine named in its body. A foreign signer under k1
        // fails, and so does an unregistered key id k2.
        Assert.Equal(LicenseEdition.Pro, EntitlementVerifier.Verify(good, Machine, keys)!.Edition);
        Assert.Null(EntitlementVerifier.Verify(good, "machine-b", keys));
        Assert.Null(EntitlementVerifier.Verify(Envelope(other, "k1"), Machine, keys));
        Assert.Null(EntitlementVerifier.Verify(Envelope(signer, "k2"), Machine, keys));
        // The parsed entitlement and the signature are kept while the edition inside CanonicalJson
        // is changed. Verification fails, so it is the signed bytes that are checked.
        var tampered = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(good.CanonicalJson).Replace("\"pro\"", "\"std\""));
        Assert.Null(EntitlementVerifier.Verify(
            new SignedEntitlement(good.Entitlement, tampered, good.SignatureB64, good.KeyId), Machine, keys));
        // The canonical form the signature covers: keys sorted, no whitespace, values as written.
        Assert.Equal("""{"a":[true,null,"x"],"b":1.50}""",
            Encoding.UTF8.GetString(LicensingJson.Canonicalize(JsonDocument.Parse("""{ "b": 1.50, "a": [true, null, "x"] }""").RootElement)));
    }

    [Fact]
    public void OnlyAnUnexpiredLicensedGateUnlocks()
    {
        // Every gate other than Licensed stays locked, and Blocked is among them. Licensed itself
        // stays locked once the licence has expired locally.
        var gates = new[]
        {
            LicenseGate.Checking(), LicenseGate.NeedsActivation(), LicenseGate.Exploring(), LicenseGate.NeedsEula(),
            LicenseGate.Blocked(new LicenseBlock(LicenseBlock.BlockKind.Offline, "")),
        };
        foreach (var gate in gates)
            Assert.False(LicenseManager.Unlocks(gate, locallyExpired: false));
        Assert.False(LicenseManager.Unlocks(LicenseGate.Licensed(), locallyExpired: true));
        Assert.True(LicenseManager.Unlocks(LicenseGate.Licensed(), locallyExpired: false));
    }

    [Fact]
    public void Explore_RefusesEveryOutput_AndInvitesToTheTrialAgain()
    {
        // With no client, background work off and an empty directory, the manager starts at
        // NeedsActivation.
        var manager = new LicenseManager(null, background: false);
        Assert.Equal(LicenseGate.GateKind.NeedsActivation, manager.Gate.Kind);
        // Exploring records the sample-data first-run choice. Then a Save request is refused and
        // sends the gate back to NeedsActivation.
        manager.ChooseExplore();
        Assert.Equal(LicenseGate.GateKind.Exploring, manager.Gate.Kind);
        Assert.Equal(FirstRunFlow.ChoiceToken(FirstRunFlow.Choice.SampleData), manager.FirstRunChoice);
        Assert.False(manager.RequireUnlock(LicenseManager.UnlockReason.Save, LicenseManager.UnlockOrigin.Window));
        Assert.Equal(LicenseGate.GateKind.NeedsActivation, manager.Gate.Kind);
    }

    [Fact]
    public void SignatureSelfCheck_BlocksABadDigestOrAnotherPublisher_AndSkipsAnUnsignedBuild()
    {
        // The trust status and certificate identity are stubbed, and the publisher name matches
        // regardless of case. A bad digest is Tampered even from the right publisher, and status 0
        // from another publisher is Tampered. A missing signature is Skipped, and only status 0
        // from the matching publisher is Valid.
        CodeSignatureResult.ResultKind Judge(int status, string signer) =>
            CodeSignatureGuard.ApplyStrategyReporting("Zennolio LLC", "Stratum.exe", _ => status,
                _ => new CodeSignatureGuard.SigningCertificateIdentity("CN=" + signer, signer, null),
                strictCertificate: true).Verdict.Kind;
        Assert.Equal(CodeSignatureResult.ResultKind.Tampered, Judge(CodeSignatureGuard.TrustEBadDigest, "ZENNOLIO LLC"));
        Assert.Equal(CodeSignatureResult.ResultKind.Tampered, Judge(0, "Someone Else"));
        Assert.Equal(CodeSignatureResult.ResultKind.Skipped, Judge(CodeSignatureGuard.TrustENoSignature, null));
        Assert.Equal(CodeSignatureResult.ResultKind.Valid, Judge(0, "ZENNOLIO LLC"));
    }

    [Fact]
    public void BillingChooser_OffersAnnualAndOneTimeFormsOfNewPurchasesOnly()
    {
        // Annual billing maps each new purchase to its annual form, and lifetime billing keeps the
        // list as given. The upgrade has no annual form and is dropped.
        CheckoutIntent[] fresh = [CheckoutIntent.NewStandard, CheckoutIntent.NewPro];
        Assert.Equal(new[] { CheckoutIntent.NewStandardAnnual, CheckoutIntent.NewProAnnual },
            PurchaseBillingRules.Intents(fresh, PurchaseBilling.Annual));
        Assert.Equal(fresh, PurchaseBillingRules.Intents(fresh, PurchaseBilling.Lifetime));
        Assert.Empty(PurchaseBillingRules.Intents([CheckoutIntent.StandardToPro], PurchaseBilling.Annual));
    }

    [Fact]
    public async Task RefusingServer_LeavesTheGateClosedAndStoresNoKey()
    {
        // Port 0 makes the system pick a free loopback port. The probe is stopped so that
        // HttpListener can bind that port.
        int port;
        using (var probe = new TcpListener(IPAddress.Loopback, 0))
        {
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var prefix = $"http://127.0.0.1:{port}/";
        using var server = new HttpListener();
        server.Prefixes.Add(prefix);
        server.Start();
        var paths = new List<string>();
        // Every path is answered with 403 and an invalid_license body, except session-status,
        // which gets 503 and an empty body. Paths are recorded under a lock because this loop runs
        // on another thread.
        var serving = Task.Run(async () =>
        {
            // A request still in flight when the server stops ends the loop; it never fails the test.
            while (server.IsListening)
            {
                try
                {
                    var context = await server.GetContextAsync();
                    lock (paths) paths.Add(context.Request.Url!.AbsolutePath);
                    bool withCode = context.Request.Url!.AbsolutePath != "/api/v1/checkout/session-status";
                    context.Response.StatusCode = withCode ? 403 : 503;
                    var refusal = Encoding.UTF8.GetBytes(withCode
                        ? """{"ok":false,"error":{"code":"invalid_license","message":"refused"}}""" : "");
                    await context.Response.OutputStream.WriteAsync(refusal);
                    context.Response.Close();
                }
                catch (Exception) { return; }
            }
        });

        var client = new LicensingApiClient(prefix.TrimEnd('/'));
        var manager = new LicenseManager(client, background: false);
        var before = manager.Gate;

        // A refused checkout does not throw. It returns Failed with the message key mapped from
        // invalid_license, while session-status throws an Http LicensingException carrying 503.
        var (outcome, message) = await manager.CheckoutAsync(CheckoutIntent.NewStandard, "a@example.org");
        Assert.Equal(LicenseManager.CheckoutOutcome.Failed, outcome);
        Assert.Equal(LicensingEnumMaps.UserMessageKey(LicensingErrorCode.InvalidLicense), message);
        var http = await Assert.ThrowsAsync<LicensingException>(() => client.CheckoutSessionStatus("s1"));
        Assert.Equal((LicensingException.ErrorKind.Http, 503), (http.Kind, http.HttpStatus));

        // Exactly two requests arrived, in this order. The gate is unchanged, import stays locked,
        // and no key was stored.
        Assert.Equal(new[] { "/api/v1/checkout", "/api/v1/checkout/session-status" }, paths);
        Assert.Equal(before, manager.Gate);
        Assert.NotEqual(LicenseGate.GateKind.Licensed, manager.Gate.Kind);
        Assert.False(manager.RequireUnlock(LicenseManager.UnlockReason.ImportOwnData, LicenseManager.UnlockOrigin.Menu));
        Assert.Equal(LicenseCredentialStore.KeyLookupState.Absent, LicenseCredentialStore.Read().State);

        // A refused deactivation reaches the account panel as its message, and the key stays.
        Assert.True(LicenseCredentialStore.Save("KEY-1"));
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(new LicenseManager(client, background: false).DeactivateAsync);
        Assert.Equal(LicensingEnumMaps.UserMessageKey(LicensingErrorCode.InvalidLicense), refused.Message);
        Assert.Equal("KEY-1", LicenseCredentialStore.Read().Key);
        // Stopping the listener makes the pending GetContextAsync throw. The catch returns, so
        // awaiting the loop completes.
        server.Stop();
        await serving;
    }
}
