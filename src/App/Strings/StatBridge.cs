using App.Strings;

namespace Strings.Bridge;

/// <summary>
/// Accessors of the statistics bridge's hidden strings. Their data is not in this repository, so
/// each accessor fails with <see cref="HiddenStringUnavailableException"/> naming itself; nothing
/// here decodes or stands in for a string.
/// </summary>
internal static class StatBridge
{
    /// <summary>The read of an accessor's entry: the hidden data is absent, so it always fails.</summary>
    private static string Entry(string accessor) =>
        throw new HiddenStringUnavailableException("Strings.Bridge.StatBridge." + accessor + "()");

    public static string ParticipationDecoration() => Entry(nameof(ParticipationDecoration));
}
