namespace StratumWin.Charts;

/// <summary>Breaks text into lines that fit a width, as a measuring function reads them.</summary>
public static class LineBreaking
{
    /// <summary>
    /// The lines of <paramref name="text"/> no wider than <paramref name="width"/>: each line
    /// break starts a line, words wrap at spaces, and a word wider than the width alone is cut
    /// between characters (never inside one). Empty text gives no lines.
    /// </summary>
    public static List<string> Wrap(string text, Func<string, float> measure, float width)
    {
        var lines = new List<string>();
        if (string.IsNullOrEmpty(text)) return lines;
        foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            var current = "";
            foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var trial = current.Length == 0 ? word : current + " " + word;
                if (measure(trial) <= width)
                {
                    current = trial;
                    continue;
                }
                if (current.Length > 0) lines.Add(current);
                current = word;
                // A word that alone is too wide is cut into the longest pieces that fit.
                while (current.Length > 0 && measure(current) > width)
                {
                    var ends = TextElements.Ends(current);
                    int fit = 1;
                    while (fit < ends.Length && measure(current[..ends[fit]]) <= width) fit++;
                    lines.Add(current[..ends[fit - 1]]);
                    current = current[ends[fit - 1]..];
                }
            }
            lines.Add(current);
        }
        return lines;
    }
}
