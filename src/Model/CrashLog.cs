using System;
using System.IO;

namespace StratumWin.Model;

/// <summary>The unhandled-exception log: how an entry is written and how it reads.</summary>
public static class CrashLog
{
    /// <summary>Appends one timestamped entry for <paramref name="ex"/>, raised at
    /// <paramref name="source"/>; a log that cannot be written is skipped.</summary>
    public static void Append(string path, string source, Exception ex)
    {
        try { File.AppendAllText(path, Entry(DateTime.Now, source, ex)); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>The entry text: time and source, then the exception with its stack.</summary>
    public static string Entry(DateTime at, string source, Exception ex) =>
        $"[{at:yyyy-MM-dd HH:mm:ss}] {source}{Environment.NewLine}{ex}{Environment.NewLine}{Environment.NewLine}";
}
