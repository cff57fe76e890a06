using System;
using System.IO;

namespace StratumWin.UI;

/// <summary>The program's diagnostic log: timestamped lines appended to StratumWin.log in the temp
/// folder. A line that cannot be written is dropped.</summary>
public static class AppLog
{
    public static string FilePath => Path.Combine(Path.GetTempPath(), "StratumWin.log");

    public static void Write(string line)
    {
        try { File.AppendAllText(FilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {line}{Environment.NewLine}"); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
