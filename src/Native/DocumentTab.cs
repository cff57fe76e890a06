/*
 * Describes one table tab: its key, name, recipe flag and rebuild refusal.
 */
namespace StratumWin.Native;

public sealed record DocumentTab(string Key, string Name, bool HasRecipe, string RebuildRefusal);
