/*
 * Turns the engine's '|'-separated post into one step whose Which names the case and whose other
 * properties carry that case's values. Parse picks the case from the first field and fills only
 * the fields that case uses, so the rest keep their empty defaults. Only Suggest makes CanRun
 * true.
 */
using System;
using System.Collections.Generic;

namespace StratumWin.Model;

/// <summary>What the choosing step paints, parsed from the engine's '|'-separated post.</summary>
public sealed class ChooserStep
{
    public enum Kind
    {
        /// <summary>Nothing to choose yet — paint a prompt, leave Analyze alone.</summary>
        Ask,
        Suggest,
        Cannot,
        /// <summary>A wire shape this build doesn't know: stand down rather than paint a guessed prompt.</summary>
        Unknown,
    }

    /// <summary>
    /// Starts at Unknown, so an empty post or an unrecognized first field leaves the step standing
    /// down.
    /// </summary>
    public Kind Which { get; private set; } = Kind.Unknown;
    public bool CanRun => Which == Kind.Suggest;
    public string Fork { get; private set; } = "";
    public string Analysis { get; private set; } = "";
    public string Chart { get; private set; } = "";
    public string Hinge { get; private set; } = "";
    public string Obstacle { get; private set; } = "";
    public bool Transposed { get; private set; }
    public IReadOnlyList<string> Alternates { get; private set; } = Array.Empty<string>();
    public IReadOnlyList<string> AlternateAnalyses { get; private set; } = Array.Empty<string>();
    public string ReadingY { get; private set; } = "";
    public string ReadingX { get; private set; } = "";
    public string Prepares { get; private set; } = "";
    public string FollowUp { get; private set; } = "";

    /// <summary>
    /// Only a Prepares that begins with the ordinal prefix yields a command: "dataCommand:sort"
    /// gives "sort", and any other value gives "".
    /// </summary>
    public string PreparesCommand => Prepares.StartsWith("dataCommand:", StringComparison.Ordinal)
        ? Prepares.Substring("dataCommand:".Length)
        : "";

    public static ChooserStep Parse(string wire)
    {
        var step = new ChooserStep();
        if (string.IsNullOrEmpty(wire)) return step;
        // At most ten fields: the tenth is a JSON array of names and keeps any '|' it holds.
        var parts = wire.Split('|', 10, StringSplitOptions.None);
        // A non-empty string always splits into at least one part, so parts[0] exists here.
        switch (parts[0])
        {
            case "ask":
                step.Which = Kind.Ask;
                if (parts.Length > 1) step.Fork = parts[1];
                break;
            case "cannot":
                step.Which = Kind.Cannot;
                if (parts.Length > 1) step.Obstacle = parts[1];
                break;
            case "suggest":
                step.Which = Kind.Suggest;
                if (parts.Length > 1) step.Analysis = parts[1];
                if (parts.Length > 2) step.Chart = parts[2];
                if (parts.Length > 3) step.Hinge = parts[3];
                // Only the exact text "1" counts as transposed; "true" or an empty field leaves it
                // false.
                if (parts.Length > 4) step.Transposed = parts[4] == "1";
                // Empty entries are dropped, so "a,,b," gives just a and b.
                if (parts.Length > 5) step.Alternates = parts[5].Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 6) step.Prepares = parts[6];
                if (parts.Length > 7) step.FollowUp = parts[7];
                if (parts.Length > 8)
                    step.AlternateAnalyses = parts[8].Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 9)
                {
                    // Blanks keep their place, so ["","Age"] sets ReadingY to "" and ReadingX to
                    // "Age"; JSON that fails to parse gives an empty list and leaves both readings
                    // blank.
                    var readings = ChooserSeed.NamesFromJsonKeepingBlanks(parts[9]);
                    if (readings.Count > 0) step.ReadingY = readings[0];
                    if (readings.Count > 1) step.ReadingX = readings[1];
                }
                break;
        }
        return step;
    }
}
