namespace StratumWin.Native;

/// <summary>A table template offered for a Montage card.</summary>
public sealed record MontageTableChoice(string Key, string Title, bool Fits);
