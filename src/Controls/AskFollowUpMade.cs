/*
 * An immutable record of a line, the Dataset it was made in, and a card string, compared by value.
 */
using StratumWin.Native;

namespace StratumWin.Controls
{
    public sealed record AskFollowUpMade(string Line, Dataset MadeIn, string MadeCard);
}
