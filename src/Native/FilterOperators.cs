using System;
using System.Collections.Generic;

namespace StratumWin.Native;

/// <summary>One operator a filter row can offer for a column, as the engine's catalog describes it.</summary>
public sealed class FilterOperatorChoice
{
	public string Token { get; set; } = "";
	public string Label { get; set; } = "";
	public string Op { get; set; } = "";
	public string FactorHint { get; set; } = "";
	public bool Dates { get; set; }
	public bool Range { get; set; }
	public bool Inverted { get; set; }
	/// <summary>How many numbers the operator reads.</summary>
	public int Nums { get; set; }
}

/// <summary>A date rule as the engine states it: its summary, its numbers and its endpoints.</summary>
public sealed class FilterDateRuleState
{
	public string Summary { get; set; } = "";
	private List<double> nums;
	public List<double> Nums { get => nums; set => nums = value; }
	public double From { get; set; }
	public double To { get; set; }
}

/// <summary>A fresh rule for a column: its operator, numbers and values.</summary>
public sealed class FilterNewRule
{
	private List<double> nums = new();
	private List<string> values = new();
	public List<double> Nums { get => nums; set => nums = value; }
	public List<string> Values { get => values; set => values = value; }
	public string Op { get; set; } = "";
	public bool Inverted { get; set; }
}

/// <summary>What a rule becomes when it moves to another column: its text, numbers, values and operator.</summary>
public sealed class FilterColumnSwitch
{
	public string Text { get; set; } = "";
	private List<double> nums = new();
	private List<string> values = new();
	public List<double> Nums { get => nums; set => nums = value; }
	public List<string> Values { get => values; set => values = value; }
	public string Op { get; set; } = "";
	public bool Inverted { get; set; }
}

public static class FilterOperatorExtensions
{
	/// <summary>
	/// Case-insensitive names let the engine's lower-case JSON keys bind to the PascalCase
	/// properties.
	/// </summary>
	private static readonly System.Text.Json.JsonSerializerOptions Opts =
		new() { PropertyNameCaseInsensitive = true };

	private static T? Read<T>(IntPtr ptr) where T : class
	{
		var json = StratumNative.TakeString(ptr);
		// An empty string or an empty object "{}" means the engine has no answer and becomes null,
		// not an object with default values.
		if (string.IsNullOrEmpty(json) || json == "{}") return null;
		try
		{
			return System.Text.Json.JsonSerializer.Deserialize<T>(json, Opts);
		}
		catch (System.Text.Json.JsonException)
		{
			// Malformed JSON is treated like no answer, so callers see null instead of an
			// exception.
			return null;
		}
	}

	/// <summary>The operators for a column in its current state, optionally keeping the rule being edited. Empty when the engine gives none.</summary>
	public static List<FilterOperatorChoice> FilterOperators(this Dataset ds, int col, string keepOp = "", bool keepInverted = false)
	{
		// A null keepOp is sent as "", and the bools cross as 1 or 0 because the native side takes
		// ints.
		return Read<List<FilterOperatorChoice>>(FilterOperatorNative.OperatorsJson(ds.Handle, col, keepOp ?? "", keepInverted ? 1 : 0)) ?? new();
	}

	/// <summary>A date rule for endpoints in serial days; a missing endpoint is passed as NaN.</summary>
	public static FilterDateRuleState? FilterDateRule(this Dataset ds, int col, string token, double? from, double? to)
	{
		// NaN marks a missing endpoint, so a real zero-day endpoint stays distinct from an absent
		// one.
		return Read<FilterDateRuleState>(FilterOperatorNative.DateRuleJson(ds.Handle, col, token, from ?? double.NaN, to ?? double.NaN));
	}

	/// <summary>A fresh rule for a column, or null when the engine gives none.</summary>
	public static FilterNewRule? NewFilterRule(this Dataset ds, int col)
	{
		return Read<FilterNewRule>(FilterOperatorNative.NewRuleJson(ds.Handle, col));
	}

	/// <summary>What a rule becomes when it moves from <paramref name="fromCol"/> to <paramref name="toCol"/>, or null when the engine gives none.</summary>
	public static FilterColumnSwitch? FilterColumnSwitch(this Dataset ds, int fromCol, int toCol, string op,
		bool inverted, bool caseSensitive, bool useRegex)
	{
		return Read<FilterColumnSwitch>(FilterOperatorNative.ColumnSwitchJson(
			ds.Handle, fromCol, toCol, op ?? "", inverted ? 1 : 0, caseSensitive ? 1 : 0, useRegex ? 1 : 0));
	}

	/// <summary>The date rule for an operator and up to two numbers; a single number stands for both, none for zero. Null when the engine gives none.</summary>
	public static FilterDateRuleState? FilterDateDays(this Dataset ds, int col, string op, IReadOnlyList<double> nums)
	{
		return Read<FilterDateRuleState>(FilterOperatorNative.DateDaysJson(
			ds.Handle, col, op, nums.Count > 0 ? nums[0] : 0, nums.Count > 1 ? nums[1] : nums.Count > 0 ? nums[0] : 0));
	}
}
