// Native-backed Summary column picker : the GROUP/LEAF TREE, top groups = the
// id-4 registry order (Row Q levels, N; Column the percentile bases and their eq
// copies; Weighted Mean/Std Err/Moe; Confidence = the ci-method choice - id 18
// reserved, hidden). Two native leaf flags (quantile_base_stat(id).is_some() = the
// appendable copy rows; weighted_variant(id).is_some() = the WEIGHTED-radio element
// filter). Leaf labels are full dictionary Display, copy leaves prefixed with the
// INTENDED copy displays (the same labels the catalog proof pins).

namespace StratumWin.Native;

/// <summary>One leaf stat of the summary column tree - Display, raw id, flags, and
/// the copy-currency result formats when applicable.</summary>
public sealed class SummaryStatLeafDto
{
    /// <summary>
    /// Raw is the registry id sent back to the engine; Display is only for labels and is never
    /// parsed.
    /// </summary>
    public string Raw { get; set; } = "";
    public string Display { get; set; } = "";
    public bool QPercent { get; set; }
    public bool Weighted { get; set; }

    /// <summary>True for a registry Confidence element (id 18 <c>ci_method</c>). The native
    /// renderer holds this element at an invalid projection so no column reaches it.</summary>
    public bool Confidence { get; set; }

    /// <summary>Leveled base's copy-currency result, with %-rounding verbatim. Prefix
    /// joins with a space; suffix juxtaposes (Moe's Bonferroni dot).</summary>
    public string? LevelPrefix { get; set; }

    /// <summary>
    /// Appended directly to the label with no space, unlike LevelPrefix, which is joined with one.
    /// </summary>
    public string? LevelSuffix { get; set; }
}

/// <summary>One top group of the summary column tree: its key, label and leaf stats.</summary>
public sealed class SummaryStatGroupDto
{
    public string Group { get; set; } = "";
    public string Label { get; set; } = "";
    /// <summary>
    /// Never null after construction, so the tree can iterate leaves without a check.
    /// </summary>
    public List<SummaryStatLeafDto> Leaves { get; set; } = new();
}
