namespace StratumWin.Model;

// RFC 4180 quoting is applied only when a field would otherwise be ambiguous, so ordinary
// output is unchanged.
public static class DelimitedText
{
    public static string CsvEscape(string? s)
    {
        // Null and empty both become an empty field.
        if (string.IsNullOrEmpty(s)) return "";
        // Tab, semicolon and pipe also force quoting, so the field stays intact under any of those
        // delimiters.
        if (s.IndexOfAny([',', '"', '\n', '\r', '\t', ';', '|']) < 0) return s;
        // Embedded quotes are doubled inside the surrounding quotes, e.g. a"b becomes "a""b".
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }
}
