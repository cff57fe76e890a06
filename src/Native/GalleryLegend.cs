using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>One key entry: color swatch plus label, with dash and fill flags for the swatch.</summary>
public sealed class GalleryLegendRow
{
	public string Label { get; set; } = "";
	public RgbaDto? Color { get; set; }
	public bool Dashed { get; set; }
	public bool Filled { get; set; }
	public bool SolidFill { get; set; }

	public sealed class RgbaDto
	{
		public double R { get; set; }
		public double G { get; set; }
		public double B { get; set; }
		public double A { get; set; } = 1;
	}
}

/// <summary>The composed gallery legend: rows parsed from the engine's legend model, with its height and display list computed by the engine.</summary>
public sealed class GalleryLegend
{
	/// <summary>
	/// Held in a static field so the delegate passed to native code is not collected while the
	/// engine may call it back.
	/// </summary>
	private static readonly DisplayListReplayer.MeasureDelegate _measure = DisplayListReplayer.Measure;
	public string Json { get; }
	public IReadOnlyList<GalleryLegendRow> Rows { get; }
	/// <summary>False when the model sets the legend invisible or there are no rows; true otherwise.</summary>
	public bool IsShown { get; }

	private GalleryLegend(string json, IReadOnlyList<GalleryLegendRow> rows, bool visible)
	{
		Json = json;
		Rows = rows;
		// A legend with no rows is never shown, whatever the model's visible flag says.
		IsShown = visible && rows.Count > 0;
	}

	public static GalleryLegend? Parse(string? json)
	{
		// Blank input or JSON null gives no legend at all, rather than a hidden one.
		if (string.IsNullOrWhiteSpace(json) || json.Trim() == "null") return null;
		var model = JsonSerializer.Deserialize<ModelDto>(json, Dataset.JsonOpts);
		if (model?.Sections == null) return null;
		// Sections are flattened in order, so rows keep their section order in one list.
		var rows = model.Sections.SelectMany(s => s).ToList();
		if (rows.Count == 0) return null;
		// A model without a legend object counts as visible.
		return new GalleryLegend(json, rows, model.Legend?.Visible ?? true);
	}

	/// <summary>
	/// A hidden legend takes no height, so the layout reserves no space for it.
	/// </summary>
	public double Height(double width) => IsShown ? StratumNative.GalleryLegendHeight(Json, width) : 0;

	public List<DrawOp> DisplayList(double width)
	{
		if (!IsShown) return new List<DrawOp>();
		try
		{
			var dl = StratumNative.TakeString(StratumNative.GalleryLegendDisplayListPtr(Json, width, _measure));
			return string.IsNullOrEmpty(dl)
				? new List<DrawOp>()
				: JsonSerializer.Deserialize<List<DrawOp>>(dl, Dataset.JsonOpts) ?? new List<DrawOp>();
		}
		finally
		{
			// Keeps the delegate reachable until the native call that uses it has returned.
			GC.KeepAlive(_measure);
		}
	}

	// Only the sections and the legend's visible flag are read here.
	private sealed class ModelDto
	{
		public List<List<GalleryLegendRow>>? Sections { get; set; }
		public LegendDto? Legend { get; set; }
	}

	private sealed class LegendDto
	{
		public bool Visible { get; set; } = true;
	}
}
