using System.Globalization;

namespace StratumWin;

/// <summary>Localisation format-argument rendering: every value lands in its own
/// string slot, and integers are formatted through the supplied formatter.</summary>
public static class LocArguments
{
	/// <summary>
	/// Returns one string per argument at the same index, so an empty array yields an empty array.
	/// Integers go through formatInteger; everything else does not.
	/// </summary>
	public static string[] Render(object[] args, Func<long, string> formatInteger)
	{
		var strings = new string[args.Length];

		for (var i = 0; i < args.Length; i++) {
			strings[i] = Render(args[i], formatInteger);
		}

		return strings;
	}

	/// <summary>
	/// A ulong above long.MaxValue would not fit the formatter's long, so it falls through to
	/// ToString unformatted.
	/// </summary>
	private static string Render(object? arg, Func<long, string> formatInteger)
		=> arg switch {
			null                       => "",
			string s                   => s,
			sbyte or byte or short or ushort or int or uint or long
			                           => formatInteger(Convert.ToInt64(arg, CultureInfo.InvariantCulture)),
			ulong u when u <= long.MaxValue
			                           => formatInteger((long)u),
			_                          => arg.ToString() ?? "",
		};
}
