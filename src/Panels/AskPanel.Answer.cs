using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using StratumWin.Controls;
using StratumWin.Licensing;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using StratumWin.UI;
using Route = StratumWin.Model.AskAnswererFlow.Route;

namespace StratumWin.Panels;

/// <summary>Asking: the answerer's decision, the consent it owes, the send, and the answer shown.</summary>
public sealed partial class AskPanel
{
    /// <summary>The licence's cloud side (the hosted answers and readings), when the licence offers one.</summary>
    internal static ICloudReadingLicense? CloudLicense => (object?)LicenseManager.Shared as ICloudReadingLicense;

    private async void AskTyped()
    {
        var typed = _composer.Text.Trim();
        if (typed.Length == 0 || _busy) return;
        _composer.Clear();
        await AskAsync(typed);
    }

    /// <summary>Asks one question (or replies to the plans the last answer holds) and shows the answer.</summary>
    private async Task AskAsync(string typed)
    {
        AddQuestion(typed);
        SetBusy(true);
        var progress = AddLine(Loc.T("Thinking…"), faint: true);
        try
        {
            var prefs = Preferences.Load();
            // A reply to held plans is settled by the engine alone: no answerer is asked.
            var answer = _pendingJson is { } pending
                ? _ds.AskReply(pending, typed, prefs.AskStratumBuildsOutright, _locked)
                : await AnswerAsync(typed, prefs, progress);
            if (answer is not null) Show(answer);
        }
        catch (Exception ex)
        {
            AppLog.Write($"ask.failed {ex.GetType().Name}: {ex.Message}");
            AddLine(Loc.T("Stratum could not answer this question."));
        }
        finally
        {
            _transcript.Children.Remove(progress);
            SetBusy(false);
        }
    }

    /// <summary>The answer to a new question from the answerer the decision names; null when nothing
    /// was sent or nothing came back (the transcript then says why).</summary>
    private async Task<AskAnswer?> AnswerAsync(string typed, Preferences prefs, TextBlock progress)
    {
        var onScreen = OnScreenCard?.Invoke() ?? ("", "");
        // Asked from the dock, at the engine's default depth.
        var request = _ds.AskRequestJson(typed, AskQuestions.PlaceDock, "", "", onScreen.Analysis, onScreen.Title, Loc.Locale);
        var license = CloudLicense;
        var decision = AskAnswererFlow.Decide(prefs, license);
        var (route, refusal) = AskAnswererFlow.RouteOf(decision, AskAnswererFlow.Answerer(prefs), DefaultLocal is not null);
        var asked = false;
        if (route == Route.Consent)
        {
            if (!AskHandOff(prefs)) return null;
            asked = true;
            decision = AskAnswererFlow.Decide(prefs, license);
            (route, refusal) = AskAnswererFlow.RouteOf(decision, AskAnswererFlow.Answerer(prefs), DefaultLocal is not null);
        }
        if (LeavesComputer(route, prefs))
        {
            // The hand-off preference: never send, ask each time, or always send.
            if (prefs.AskStratumHandOff == "never") (route, refusal) = (Route.Refused, AskAnswererFlow.RefusalToken(AskGateCode.NotAllowed));
            else if (prefs.AskStratumHandOff == "ask" && !asked && !AskHandOff(prefs)) return null;
        }
        if (!string.IsNullOrEmpty(decision.Progress)) progress.Text = decision.Progress;
        switch (route)
        {
            case Route.Refused:
            case Route.Consent:
                ShowRefusal(refusal ?? AskAnswererFlow.RefusalToken(AskGateCode.NotAllowed));
                return null;
            case Route.Local:
                return await LocalAnswerAsync(request, prefs);
        }
        var sent = await AskAnswererFlow.SendAsync(prefs, license, _ds.Handle, request, route, _followup);
        _followup = sent.FollowupToken;
        if (!string.IsNullOrEmpty(sent.AllowanceNotice)) AddLine(sent.AllowanceNotice, faint: true);
        if (sent.PlanJson is null)
        {
            ShowRefusal(AskAnswererFlow.RefusalToken(sent.Refusal ?? AskGateCode.NotReached));
            return null;
        }
        if (!string.IsNullOrEmpty(sent.AnsweredBy)) AddLine(Loc.T("Answered by {0}", sent.AnsweredBy), faint: true);
        return _ds.AskAnswer(sent.PlanJson, prefs.AskStratumBuildsOutright, _locked);
    }

    /// <summary>Whether a question on this route leaves the computer.</summary>
    private static bool LeavesComputer(Route route, Preferences prefs) =>
        route is Route.Stratum or Route.OwnKey || (route == Route.Provider && AskAnswererFlow.LeavesComputer(prefs));

    /// <summary>Asks whether questions may leave the computer, and keeps the choice: never declines,
    /// ask and always allow (ask asks again next time). True when this question may go.</summary>
    private bool AskHandOff(Preferences prefs)
    {
        var dialog = new AskHandOffDialog(Window.GetWindow(this));
        if (dialog.ShowDialog() != true || dialog.Choice is null) return false;
        prefs.AskStratumHandOff = dialog.Choice;
        if (dialog.Choice == "never")
        {
            AskAnswererFlow.Decline(prefs);
            ShowRefusal(AskAnswererFlow.RefusalToken(AskGateCode.NotAllowed));
            return false;
        }
        AskAnswererFlow.Allow(prefs);
        return true;
    }

    /// <summary>The local answerer's answer: its availability first, then the routed request, which the
    /// engine decides on (a plan to build, a text, or an error).</summary>
    private async Task<AskAnswer?> LocalAnswerAsync(string request, Preferences prefs)
    {
        var local = DefaultLocal!;
        var availability = await local.AvailabilityAsync();
        if (!string.IsNullOrEmpty(availability))
        {
            AddLine(availability);
            return null;
        }
        var reply = await local.RouteAsync(request);
        if (string.IsNullOrEmpty(reply))
        {
            ShowRefusal(AskAnswererFlow.RefusalToken(AskGateCode.NotReached));
            return null;
        }
        var (plan, text, error) = AskAnswererFlow.LocalDecision(_ds.AskLocalDecide(reply, request));
        if (!string.IsNullOrEmpty(text)) AddLine(text);
        if (!string.IsNullOrEmpty(error)) AddLine(error);
        if (plan is not null) return _ds.AskAnswer(plan, prefs.AskStratumBuildsOutright, _locked);
        if (string.IsNullOrEmpty(text) && string.IsNullOrEmpty(error))
            ShowRefusal(AskAnswererFlow.RefusalToken(AskGateCode.UnusablePlan));
        return null;
    }

    /// <summary>A refusal in the answerer's words, and the way to Preferences when it offers one.</summary>
    private void ShowRefusal(string token)
    {
        var text = AskAnswererNative.Copy(token);
        AddLine(string.IsNullOrEmpty(text) ? Loc.T("Stratum could not answer this question.") : text);
        if (AskAnswererNative.OffersPreferences(token))
            AddLine(Loc.T("You can choose who answers in Preferences ▸ Ask Stratum."), faint: true);
    }

    // ---- The answer ----

    private void Show(AskAnswer answer)
    {
        if (!string.IsNullOrEmpty(answer.Refusal)) AddLine(answer.Refusal);
        if (!string.IsNullOrEmpty(answer.Intent)) AddLine(answer.Intent, faint: true);
        if (!string.IsNullOrEmpty(answer.Say)) AddLine(answer.Say);
        if (!string.IsNullOrEmpty(answer.TurnLine)) AddLine(answer.TurnLine, faint: true);
        foreach (var card in answer.ChooserCards) AddCard(card);
        _pendingJson = answer.PendingJson();
        if (answer.Replies.Count > 0) AddReplies(answer.Replies);
        if (answer.Cards.Count == 0 && answer.Offered == false) AddListDoor();
        if (answer.Built is { Count: > 0 } built)
        {
            _locked = built[^1];
            CardsBuilt?.Invoke(built);
        }
        if (answer.StepKind == "addColumn") TableChanged?.Invoke();
    }

    /// <summary>One card the answer offers, with its reason and the button that makes it. A card proven
    /// not to build here keeps its button off.</summary>
    private void AddCard(AskCard card)
    {
        var box = new StackPanel();
        box.Children.Add(new TextBlock
        {
            Text = card.Title ?? card.Lead ?? card.Analysis ?? card.Kind,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
        });
        if (!string.IsNullOrEmpty(card.FollowUp))
            box.Children.Add(new TextBlock
            {
                Text = card.FollowUp, TextWrapping = TextWrapping.Wrap,
                FontSize = StratumTheme.SubheadlineSize, Foreground = StratumTheme.SecondaryText,
                Margin = new Thickness(0, 2, 0, 0),
            });
        foreach (var line in card.Explanation ?? new List<AskExplanationLine>())
            if (!string.IsNullOrEmpty(line.Text))
                box.Children.Add(new TextBlock { Text = line.Text, TextWrapping = TextWrapping.Wrap, FontSize = StratumTheme.CalloutSize });
        var make = new Button
        {
            Content = Loc.T("Make This Card"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 6, 0, 0),
            IsEnabled = card.Builds != false,
        };
        if (card.Builds == false) make.ToolTip = Loc.T("This card cannot be made from this data.");
        make.Click += (_, _) => OfferAccepted?.Invoke(card);
        box.Children.Add(make);
        _transcript.Children.Add(new Border
        {
            BorderBrush = new SolidColorBrush(StratumTheme.Separator),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 4, 0, 4),
            Child = box,
        });
        ScrollToEnd();
    }

    /// <summary>The replies the answer offers; a tap asks that reply.</summary>
    private void AddReplies(IReadOnlyList<string> replies)
    {
        var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        foreach (var reply in replies)
        {
            var button = new Button { Content = reply, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 6, 6) };
            button.Click += async (_, _) =>
            {
                if (_busy) return;
                await AskAsync(reply);
            };
            row.Children.Add(button);
        }
        _transcript.Children.Add(row);
        ScrollToEnd();
    }

    /// <summary>The door to the list of analyses when the answer offers no card.</summary>
    private void AddListDoor()
    {
        var door = new Button
        {
            Content = Loc.T("Choose from the List of Analyses…"),
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 2, 8, 2),
            Margin = new Thickness(0, 4, 0, 4),
        };
        door.Click += (_, _) => ListDoorChosen?.Invoke();
        _transcript.Children.Add(door);
        ScrollToEnd();
    }
}
