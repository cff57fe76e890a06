using System.IO;
using System.Text.Json;

namespace StratumWin.Licensing;

/// <summary>Writes the ask exchanges — each request and its reply — to a
/// log under the user's local application data.</summary>
public static partial class AskExchangeLog
{
    /// <summary>Settable so the log can be aimed at another directory;
    /// production keeps the default.</summary>
    public static string? Directory { get; set; }

    /// <summary>
    /// This resolves to something like %LOCALAPPDATA%\Stratum\ask\exchange. It is computed on each
    /// read and does not create the directory.
    /// </summary>
    public static string DefaultDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Stratum", "ask", "exchange");

    /// <summary>The cloud request exactly as sent and the reply
    /// exactly as it came back.</summary>
    public static void Cloud(string what, string url,
        string request, string reply, int status, double seconds)
        => Write(Directory, what, url, request, reply, status, seconds * 1000);

    /// <summary>Appends one exchange as a JSON line to the day's (UTC) file in <paramref name="directory"/>;
    /// nothing when the directory is null or blank (the log is off). A line that cannot be written is
    /// dropped.</summary>
    public static void Write(string? directory, string what, string url,
        string request, string? reply, int status, double milliseconds)
    {
        if (string.IsNullOrWhiteSpace(directory)) return;
        var now = DateTime.UtcNow;
        var line = JsonSerializer.Serialize(new
        {
            at = now.ToString("o"),
            what,
            url,
            status,
            ms = Math.Round(milliseconds),
            request,
            reply,
        });
        try
        {
            System.IO.Directory.CreateDirectory(directory);
            File.AppendAllText(Path.Combine(directory, $"ask-{now:yyyy-MM-dd}.jsonl"), line + Environment.NewLine);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
