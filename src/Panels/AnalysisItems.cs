namespace StratumWin.Panels;

/// <summary>The names and help texts of the report switches an analysis panel lists.</summary>
internal static class AnalysisItems
{
    /// <summary>The English name of a switch (the caller localises it), or null for an unknown key.</summary>
    public static string? NameOf(string key) => key switch
    {
        "groupMeans" => "Group Means",
        "levene" => "Levene's Test",
        "welch" => "Welch's F",
        "tukey" => "Tukey HSD",
        "gamesHowell" => "Games–Howell",
        "dunn" => "Dunn's Test",
        _ => null,
    };

    /// <summary>The localised help text of a switch, or "" for an unknown key.</summary>
    public static string HelpOf(string key) => key switch
    {
        "groupMeans" => Loc.T("Each group's count, mean, standard deviation and confidence interval."),
        "levene" => Loc.T("Tests whether the groups' variances are equal."),
        "welch" => Loc.T("The one-way F test without assuming equal variances."),
        "tukey" => Loc.T("Every pairwise comparison of group means, assuming equal variances."),
        "gamesHowell" => Loc.T("Every pairwise comparison of group means without assuming equal variances."),
        "dunn" => Loc.T("Nonparametric pairwise comparisons of the groups' mean ranks."),
        _ => "",
    };
}
