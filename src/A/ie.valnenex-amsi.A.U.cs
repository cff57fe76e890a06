/*
 * Writes a one-line description of a licence-signature observation to a text file. The file sits
 * under local application data, or under the directory set through DirectoryOverride. Note turns
 * the observation's state into text through Describe and passes the UTF-8 bytes, without a
 * byte-order mark, to AtomicFile.Write.
 */
using System;
using System.IO;
using System.Text;
using StratumWin.Storage;

namespace A;

internal static class SignatureObservationLog
{
	internal const string FileName = "signature-observation.txt";

	private static string? directoryOverride;

	internal static string? DirectoryOverride
	{
		get
		{
			return directoryOverride;
		}
		set
		{
			directoryOverride = value;
		}
	}

	private static string Directory
	{
		get
		{
			// A non-null override always takes precedence over the default folder under local
			// application data.
			return DirectoryOverride ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ie.valnenex.BO());
		}
	}

	internal static string FilePath => Path.Combine(Directory, ie.valnenex.GI());

	internal static void Note(p observation)
	{
		// Any failure while writing is discarded, so noting an observation never throws to its
		// caller.
		try
		{
			AtomicFile.Write(FilePath, new UTF8Encoding(false).GetBytes(Describe(observation)));
		}
		catch
		{
		}
	}

	private static string Describe(P observation)
	{
		string result;
		switch (observation.State)
		{
		case o.AMSIBlocking:
			// For the blocking state the text depends on PinMatches, with separate texts for no
			// value, true and false.
			result = ((!observation.PinMatches.HasValue) ? ie.valnenex.Gw() : (observation.PinMatches.Value ? ie.valnenex.Gv() : ie.valnenex.GW()));
			break;
		case o.KeyAnswersWrongKey:
			result = ie.valnenex.GX();
			break;
		case o.LicenceExpired:
			result = ie.valnenex.Gx();
			break;
		case o.NoLicence:
			result = ie.valnenex.GY();
			break;
		case o.NoInternet:
			result = ie.valnenex.Gy();
			break;
		case o.LicenceTampered:
			result = ie.valnenex.GZ();
			break;
		case o.PetitionRejected:
			result = ie.valnenex.Gz();
			break;
		case o.Verified:
			result = ie.valnenex.gA();
			break;
		// States not listed above share one fallback text.
		default:
			result = ie.valnenex.ga();
			break;
		}
		return result;
	}
}
