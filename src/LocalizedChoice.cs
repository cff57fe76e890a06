namespace StratumWin;

/// <summary>A combo entry pairing a raw value with a display label. Label is
/// whatever the translation function handed back.</summary>
public sealed class LocalizedChoice
{
	public string Raw
	{
		get;
	}

	public string Label
	{
		get;
	}

	public LocalizedChoice(string raw, string label)
	{
		Raw   = raw;
		Label = label;
	}

	/// <summary>A combo's entries with localized labels, paired with their raw
	/// values.</summary>
	public static LocalizedChoice[] For(IReadOnlyList<string> raw, Func<string, string> translate)
	{
		// Order and length follow raw, and translate is called once per entry, duplicates
		// included.
		var choices = new LocalizedChoice[raw.Count];

		for (var i = 0; i < raw.Count; i++) {
			choices[i] = new LocalizedChoice(raw[i], translate(raw[i]));
		}

		return choices;
	}

	/// <summary>
	/// The combo shows the label, while Raw keeps the value to store.
	/// </summary>
	public override string ToString()
		=> Label;
}
