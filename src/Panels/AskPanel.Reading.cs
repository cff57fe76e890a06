using System.Windows;
using System.Windows.Controls;
using StratumWin.Controls;
using StratumWin.Model;
using StratumWin.Native;
using StratumWin.Theme;
using StratumWin.UI;

namespace StratumWin.Panels;

/// <summary>Explain: a card's reading in the transcript, and its cloud reading on request.</summary>
public sealed partial class AskPanel
{
    /// <summary>Reads one card: the engine's headline, the rest behind More, and — after a reading, when
    /// the licence offers cloud readings and the hosted service writes the answerer's readings — the
    /// button that asks for one. Another answerer writes its own readings and asks consent only when it
    /// leaves the computer, so the card goes to the service only where that consent is asked.</summary>
    public void ShowReading(string analysisID, string analysisName)
    {
        var title = _ds.AskReadingTitle(analysisID);
        AddHeading(Loc.T("About “{0}”", string.IsNullOrEmpty(title) ? analysisName : title));
        var (outcome, reading) = AskReading.Resolve(false, () => _ds.AskCanExplain(analysisID), () => _ds.AskReading(analysisID));
        switch (outcome)
        {
            case AskReading.Outcome.NothingToExplain:
                AddLine(Loc.T("There is nothing to explain on this card yet."));
                return;
            case AskReading.Outcome.NoLines:
                AddLine(Loc.T("Stratum has no reading for this card."));
                return;
        }
        foreach (var line in reading!.Headline) AddLine(line);
        if (AskReading.ShowsMore(outcome, reading))
        {
            var more = new StackPanel();
            foreach (var line in reading.More)
                more.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) });
            _transcript.Children.Add(new Expander { Header = Loc.T("More"), Content = more, Margin = new Thickness(0, 2, 0, 4) });
        }
        if (AskReading.ShowsFooter(outcome) && CloudLicense is not null
            && AskAnswererNative.Read(Preferences.Load().AskAnswerer).ReadingSource == CloudReadingNative.Offer.Included)
        {
            var read = new Button
            {
                Content = Loc.T("Read It in Plain Words"),
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(8, 2, 8, 2),
                Margin = new Thickness(0, 4, 0, 4),
            };
            read.Click += (_, _) => ReadInPlainWords(analysisID, read);
            _transcript.Children.Add(read);
        }
        ScrollToEnd();
    }

    /// <summary>The card's cloud reading: consent first when it is owed, then the reading with its
    /// footer and any allowance notice.</summary>
    private async void ReadInPlainWords(string analysisID, Button button)
    {
        if (CloudLicense is not { } license) return;
        var prefs = Preferences.Load();
        if (CloudReadingFlow.ConsentNeeded(prefs))
        {
            if (new CloudReadingConsentDialog(Window.GetWindow(this)).ShowDialog() != true)
            {
                AskAnswererFlow.Decline(prefs);
                return;
            }
            AskAnswererFlow.Allow(prefs);
        }
        button.IsEnabled = false;
        var phrase = CloudReadingNative.Progress(AskAnswererNative.Read(prefs.AskAnswerer).ReadingSource);
        var progress = AddLine(string.IsNullOrEmpty(phrase) ? Loc.T("Reading…") : phrase, faint: true);
        try
        {
            var result = await CloudReadingFlow.ReadAsync(prefs, license, _ds.Handle, analysisID);
            if (!string.IsNullOrEmpty(result.AllowanceNotice)) AddLine(result.AllowanceNotice, faint: true);
            if (result.Outcome.IsReading)
            {
                AddLine(result.Outcome.Reading!);
                if (!string.IsNullOrEmpty(result.Footer)) AddLine(result.Footer, faint: true);
            }
            else
            {
                AddLine(string.IsNullOrEmpty(result.Outcome.Line) ? Loc.T("The reading could not be made.") : result.Outcome.Line);
                button.IsEnabled = result.Outcome.CanRetry;
            }
        }
        catch (Exception ex)
        {
            AppLog.Write($"ask.reading.failed {ex.GetType().Name}: {ex.Message}");
            AddLine(Loc.T("The reading could not be made."));
            button.IsEnabled = true;
        }
        finally
        {
            _transcript.Children.Remove(progress);
        }
    }
}
