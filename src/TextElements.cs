using System.Globalization;

namespace StratumWin;

/// <summary>Grapheme-cluster positions of strings. An emoji ZWJ sequence or a
/// combining accent must not be split by an insertion point or a chunk
/// boundary.
///
/// Positions are UTF-16 indices.</summary>
public static class TextElements
{
	/// <summary>Exclusive end index of each grapheme cluster: Ends(s)[i] is where
	/// cluster i+1 starts, Ends(s)[^1] == s.Length. Empty for an empty or null
	/// string.</summary>
	public static int[] Ends(string? s)
	{
		if (string.IsNullOrEmpty(s)) {
			return Array.Empty<int>();
		}

		// ParseCombiningCharacters gives each cluster's start index; the first is always 0, so it
		// is dropped and s.Length is appended.
		int[] starts = StringInfo.ParseCombiningCharacters(s);
		int[] ends = new int[starts.Length];

		for (int i = 0; i + 1 < starts.Length; i++) {
			ends[i] = starts[i + 1];      // a cluster ends where the next begins
		}

		// For "ab" starts are [0,1], so ends become [1,2].
		ends[^1] = s.Length;
		return ends;
	}

	/// <summary>The first <paramref name="count"/> grapheme clusters of
	/// <paramref name="s"/> — "" for count &lt;= 0 and the whole string when
	/// count reaches or exceeds its cluster count.</summary>
	public static string Prefix(string s, int count)
	{
		if (count <= 0 || string.IsNullOrEmpty(s)) {
			return "";
		}

		int[] ends = Ends(s);

		// Cluster count is ends.Length; asking for all or more clusters returns s itself.
		return count < ends.Length ? s.Substring(0, ends[count - 1]) : s;
	}

	/// <summary>Unicode code-point reading at a unit index, pairing surrogates.</summary>
	private static int CodePointAt(string s, int i)
		=> char.IsSurrogate(s[i])
			? char.IsSurrogatePair(s, i) ? char.ConvertToUtf32(s, i) : 0xFFFD  // lone surrogates render as U+FFFD
			: s[i];

	/// <summary>Splits <paramref name="s"/> into consecutive chunks of
	/// <paramref name="count"/> clusters each — the last one shorter —
	/// concatenating back to s.</summary>
	public static IEnumerable<string> Chunks(string s, int count)
	{
		if (string.IsNullOrEmpty(s) || count <= 0) {
			yield break;
		}

		int[] ends = Ends(s);
		int start = 0;
		// i indexes the last cluster of the current chunk. With 5 clusters and count 2, the ends
		// used are ends[1], ends[3], then ends[4].
		int i = count - 1;

		while (true) {
			// Clamping lets the final chunk be shorter instead of reading past the end.
			int end = ends[Math.Min(i, ends.Length - 1)];
			yield return s.Substring(start, end - start);

			start = end;

			// Stops once the chunk just yielded reached s.Length, so no empty trailing chunk is
			// produced.
			if (i >= ends.Length - 1) {
				yield break;
			}

			i += count;
		}
	}
}
