/*
 * Compares two optional dates, treating a missing date on either side as in order.
 */
using System;

namespace A;

internal static class DateOrder
{
	public static bool IsNotAfter(DateTime? first, DateTime? second)
	{
		if (!second.HasValue || !first.HasValue)
		{
			return true;
		}
		return first.Value <= second.Value;
	}
}
