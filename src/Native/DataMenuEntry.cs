using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>One entry of a data menu as the engine describes it, with an optional submenu made of sections.</summary>
public sealed class DataMenuEntry
{
	/// <summary>
	/// Null until set: an entry without a submenu leaves this null rather than empty, so callers
	/// must check before walking sections.
	/// </summary>
	private List<List<DataMenuEntry>> submenu;

	public string OnTitle { get; set; }
	public string Shortcut { get; set; }
	public bool Toggle { get; set; }
	public List<List<DataMenuEntry>> Submenu { get => submenu; set => submenu = value; }
	public double[] Swatch { get; set; }
	public string Glyph { get; set; }
	public string Gesture { get; set; }
	public string Tag { get; set; } = "";
	public string Title { get; set; } = "";
}
