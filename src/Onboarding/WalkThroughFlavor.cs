/*
 * Names which walk-through variant runs; the values count up from 0.
 */
using StratumWin.Native;

namespace StratumWin.Onboarding;

/// <summary>The walk-through flavours.</summary>
public enum WalkThroughFlavor
{
    Explore,
    Trial,
    Paid,
}
