/*
 * Covers the workflow helpers that touch files: the recent-workflows list, the check for a zone
 * mark, and writing a run's output files. The file tests work in a fresh temporary folder, which
 * finally deletes even when an assertion fails.
 */
using System.IO;
using Xunit;

namespace StratumWin.Tests;

public class WorkflowTests
{
    [Fact]
    public void RecentWorkflowsPutTheNewestFirstOnceWithinTheCap()
    {
        // Reopening one already listed moves it up, whatever the case of its spelling.
        Assert.Equal(new[] { "b", "a", "c" }, WorkflowRecentsMenu.Noted(new[] { "a", "B", "c" }, "b", 3));
        // A new one pushes the oldest off the end.
        Assert.Equal(new[] { "d", "a", "b" }, WorkflowRecentsMenu.Noted(new[] { "a", "b", "c" }, "d", 3));
        // A cap of 0 keeps nothing, not even the item just noted.
        Assert.Empty(WorkflowRecentsMenu.Noted(new[] { "a" }, "b", 0));
    }

    [Fact]
    public void OnlyAFileWithAZoneMarkCameFromElsewhereAndNoFileHasNoIdentity()
    {
        Assert.False(WorkflowCodeTrustQuestion.IsFromElsewhere(null));
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var file = Path.Combine(dir.FullName, "flow.stratumflow");
            File.WriteAllText(file, "");
            Assert.False(WorkflowCodeTrustQuestion.IsFromElsewhere(file));
            // Writing to file:Zone.Identifier creates that NTFS alternate stream on the same file.
            // The file's contents stay empty, so the check is reading the stream.
            File.WriteAllText(file + ":Zone.Identifier", "[ZoneTransfer]\nZoneId=3\n");
            Assert.True(WorkflowCodeTrustQuestion.IsFromElsewhere(file));
        }
        finally { dir.Delete(true); }
        // An unsaved workflow has no identity, so nothing of it is remembered as trusted.
        Assert.Equal("", WorkflowCodeTrustQuestion.IdentityOf(null));
    }

    [Fact]
    public void ARunsSavedPathIsTheFirstFileWrittenNeverAnError()
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            var unwritable = Path.Combine(dir.FullName, "missing", "a.csv");
            var written = Path.Combine(dir.FullName, "b.csv");
            // Data is base64 text, as the x read back below shows. The first path's folder does
            // not exist, so its write fails.
            var files = new[] { new StratumWin.Native.WorkflowRunResult.File { Path = unwritable, Data = "eA==" },
                new StratumWin.Native.WorkflowRunResult.File { Path = written, Data = "eA==" } };
            // Write returns the first path actually written and moves past the failed one rather
            // than throwing or reporting it.
            Assert.Equal(written, StratumWin.Native.WorkflowFiles.Write(files));
            Assert.Equal("x", File.ReadAllText(written));
        }
        finally { dir.Delete(true); }
    }
}
