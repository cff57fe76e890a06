/*
 * Decides how a delimiter change affects the consecutive-delimiters option: switching to a space
 * turns it on, and leaving a space turns it off only when that setting was implied.
 */
namespace StratumWin.Model;

public static class ImportDelimiterRules
{
    public static bool ImpliesConsecutiveDelimiters(string delimiter) => delimiter == " ";

    public static bool ShouldTurnOnConsecutiveDelimiters(string oldDelimiter, string newDelimiter) =>
        newDelimiter != oldDelimiter && ImpliesConsecutiveDelimiters(newDelimiter);

    public static bool ShouldTurnOffConsecutiveDelimiters(
        string oldDelimiter,
        string newDelimiter,
        bool wasImplied) =>
        newDelimiter != oldDelimiter && !ImpliesConsecutiveDelimiters(newDelimiter) && wasImplied;
}
