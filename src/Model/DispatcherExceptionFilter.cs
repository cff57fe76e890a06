/*
 * Decides whether an exception is an InvalidOperationException raised from
 * ItemContainerGenerator.StartAt by checking three signals in turn: the reflected throwing method,
 * then the top stack-trace line from DeepestFrame, then the message text.
 */
using System;

namespace StratumWin.Model;

public static class DispatcherExceptionFilter
{
    private const string GeneratorType = "System.Windows.Controls.ItemContainerGenerator";
    private const string GeneratorMethod = "StartAt";
    // Fallback when neither the throwing method nor the top stack frame identifies the generator.
    private const string EnglishMessage = "content generation is in progress";

    public static bool IsBenignContainerGeneratorReentrancy(Exception ex)
    {
        if (ex is not InvalidOperationException) return false;
        var site = ex.TargetSite;
        // Keyed on the exception's own throwing frame, not on process state.
        if (site is not null
            && string.Equals(site.Name, GeneratorMethod, StringComparison.Ordinal)
            && string.Equals(site.DeclaringType?.FullName, GeneratorType, StringComparison.Ordinal))
            return true;
        // StackTrace is null for an exception that was never thrown, so DeepestFrame returns null
        // and only the message check remains.
        var frame = DeepestFrame(ex.StackTrace);
        if (frame is not null && frame.Contains(GeneratorType + "." + GeneratorMethod, StringComparison.Ordinal))
            return true;
        // This is an ordinal, case-sensitive substring match, so any other wording yields false.
        return ex.Message.Contains(EnglishMessage, StringComparison.Ordinal);
    }

    public static string? DeepestFrame(string? stackTrace)
    {
        if (string.IsNullOrEmpty(stackTrace)) return null;
        // Trim also strips the \r left when CRLF text is split on \n; the first non-blank line is
        // the innermost frame.
        foreach (var raw in stackTrace.Split('\n'))
        {
            var line = raw.Trim();
            if (line.Length > 0) return line;
        }
        return null;
    }
}
