using System.IO;
using StratumWin.Model;
using StratumWin.Native;
using Xunit;

namespace StratumWin.Tests;

/// <summary>The start path's rules that run without a window or the engine: the hand-off between
/// copies, the crash log, the route a file takes, and the import wizard's breaks and seeding.</summary>
public class StartPathTests
{
    [Fact]
    public void SingleInstance_HandsArgumentsOverThePipe_QueuedUntilDelivery()
    {
        SingleInstance.NameOverride = "StratumWinTest." + Guid.NewGuid().ToString("N");
        var arrived = new SemaphoreSlim(0);
        var delivered = new List<string[]>();
        try
        {
            Assert.True(SingleInstance.TryAcquire());
            Assert.False(SingleInstance.TryAcquire());   // a second copy finds the session held
            SingleInstance.Serve(work => { work(); arrived.Release(); });

            SingleInstance.SendToPrimary(["first.csv"]);
            Assert.True(arrived.Wait(5000));
            Assert.Empty(delivered);                      // nobody opens files yet: it waits
            SingleInstance.DeliverTo(args => delivered.Add(args));
            Assert.Equal(Path.GetFullPath("first.csv"), Assert.Single(delivered).Single());

            SingleInstance.SendToPrimary(["", "b.txt"]);
            Assert.True(arrived.Wait(5000));
            Assert.Equal(["", Path.GetFullPath("b.txt")], delivered[1]);
        }
        finally
        {
            SingleInstance.Release();
        }
        // Released, the next copy becomes the primary.
        Assert.True(SingleInstance.TryAcquire());
        SingleInstance.Release();
        SingleInstance.NameOverride = null;
    }

    [Fact]
    public void CrashLog_AppendsEntries()
    {
        var path = Path.Combine(Path.GetTempPath(), $"crash-{Guid.NewGuid():N}.log");
        try
        {
            CrashLog.Append(path, "Dispatcher", new InvalidOperationException("first"));
            CrashLog.Append(path, "AppDomain", new ArgumentException("second"));
            var text = File.ReadAllText(path);
            Assert.True(text.IndexOf("Dispatcher") < text.IndexOf("InvalidOperationException: first"));
            Assert.True(text.IndexOf("first") < text.IndexOf("AppDomain"));
            Assert.Contains("ArgumentException: second", text);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Acknowledgments_EveryComponentHasItsLicenceTextEmbedded()
    {
        foreach (var credit in ThirdPartyLicenses.All)
            Assert.Contains(credit.License.Split(' ')[0] switch
            {
                "MIT" => "Permission is hereby granted",
                "BSD-3-Clause" => "Redistribution and use",
                "Apache-2.0" => "Apache License",
                _ => "blessing",
            }, credit.Text);
    }

    [Fact]
    public void TextImportRoute_ChoosesTheRouteByFile()
    {
        Func<string, bool> yes = _ => true, no = _ => false;
        // A document wins before the engine's answer and the importers are asked.
        Assert.Equal(ImportRouteKind.Document, TextImportRoute.For("a.STRATUM", true, yes, yes));
        Assert.Equal(ImportRouteKind.Unreadable, TextImportRoute.For("a.sav", true, yes, yes));
        Assert.Equal(ImportRouteKind.Labelled, TextImportRoute.For("a.sav", false, yes, yes));
        Assert.Equal(ImportRouteKind.Workbook, TextImportRoute.For("a.xlsx", false, no, yes));
        Assert.Equal(ImportRouteKind.Text, TextImportRoute.For("a.csv", false, no, no));
        // Fixed-width text goes through the wizard; delimited text opens directly.
        Assert.True(TextImportRoute.NeedsWizard(@"C:\data\table.PRN"));
        Assert.False(TextImportRoute.NeedsWizard("table.csv"));
    }

    [Fact]
    public void ImportWizard_TypedBreaksAreCleaned_AndSeedingHappensOnce()
    {
        // Any separators, out of order and repeated; zero and positions past the line are dropped.
        var breaks = ImportFixedWidthRules.Parse(" 12;4, x 4\t0 30 19", lineWidth: 20);
        Assert.Equal([4, 12, 19], breaks);
        Assert.Equal("4, 12, 19", ImportFixedWidthRules.Format(breaks));
        Assert.Empty(ImportFixedWidthRules.Parse(null, 20));

        Assert.Equal(new ImportAnalysisSeeding.Outcome(true, "dd/mm/yyyy", true),
            ImportAnalysisSeeding.Seed(false, "mm/dd/yyyy", "dd/mm/yyyy"));
        Assert.Equal(new ImportAnalysisSeeding.Outcome(true, ".", false),
            ImportAnalysisSeeding.Seed(false, ".", "."));
        // An empty detection leaves it unseeded; a seeded value is never reseeded.
        Assert.Equal(new ImportAnalysisSeeding.Outcome(false, "", false),
            ImportAnalysisSeeding.Seed(false, "", ""));
        Assert.Equal(new ImportAnalysisSeeding.Outcome(true, "Delimited", false),
            ImportAnalysisSeeding.Seed(true, "Delimited", "Fixed Width"));
    }
}
