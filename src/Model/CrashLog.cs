using System;
using System.IO;

namespace StratumWin.Model;

/// <summary>The unhandled-exception log: which errors are written, and how an entry reads.</summary>
public static class CrashLog
{
    /// <summary>Entries written after this many are dropped for the rest of the session.</summary>
    public const int Cap = 200;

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

    /// <summary>The per-session filter: a message equal to the previous one is skipped, and after
    /// <see cref="Cap"/> + 1 entries nothing more is admitted.</summary>
    public sealed class Gate
    {
        private string? _lastMessage;
        private int _count;

        /// <summary>True when an error with <paramref name="message"/> is to be written.</summary>
        public bool Admit(string message)
        {
            if (message == _lastMessage || _count > Cap) return false;
            _lastMessage = message;
            _count++;
            return true;
        }
    }
}
