/*
 * Defines the provisional-trial record and a smaller mirror copy. Merging them keeps the trial
 * from looking younger or less used than either copy shows.
 */
using System;
using System.IO;
using StratumWin.Model;
using StratumWin.Storage;
using System.Text.Json;

namespace StratumWin.Licensing;

public static class ProvisionalTrialStore
{
	public enum LookupKind
	{
		Found,
		Absent,
		Unreadable
	}

	public sealed record Record(DateTime StartedAt, string? Email, bool? LapseNoted = null, string? HeldKey = null, bool? HeldKeyStored = null, double? UsedSeconds = null, bool? MarketingConsent = null);

	public sealed record Mirror(DateTime StartedAt, double UsedSeconds, bool? LapseNoted = null);

	public const string MirrorFileName = "provisional-trial.json";

	private static string Target
	{
		get { return ie.valnenex.GH(); }
	}

	private static string MirrorPath
	{
		get { return Path.Combine(InstallFlags.StoreDirectory, ie.valnenex.Gg()); }
	}

	public static ProvisionalTrialStore.Record Merged(ProvisionalTrialStore.Record record, ProvisionalTrialStore.Mirror? mirror)
	{
		if (mirror != null)
		{
			// The earliest start, the larger used time and a true lapse flag win. For example,
			// record 100 s and mirror 250 s give 250 s, and a missing UsedSeconds counts as 0.
			return record with
			{
				StartedAt = ((mirror.StartedAt < record.StartedAt) ? mirror.StartedAt : record.StartedAt),
				UsedSeconds = Math.Max(record.UsedSeconds.GetValueOrDefault(), mirror.UsedSeconds),
				LapseNoted = ((mirror.LapseNoted == true) ? true : record.LapseNoted)
			};
		}
		// With no mirror the record is returned unchanged.
		return record;
	}
}
