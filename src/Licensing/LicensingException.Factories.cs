using System;

namespace StratumWin.Licensing;

// The factories of the kinds other than Backend.
public sealed partial class LicensingException
{
	/// <summary>The server could not be reached, or the request timed out.</summary>
	public static LicensingException Transport(Exception inner) =>
		new(ErrorKind.Transport, "The licensing server could not be reached.", inner: inner);

	/// <summary>The server answered with a status and no error code this app reads.</summary>
	public static LicensingException Http(int status) =>
		new(ErrorKind.Http, "The licensing server answered with HTTP " + status + ".", httpStatus: status);

	/// <summary>A response arrived but could not be read.</summary>
	public static LicensingException Decoding(Exception inner) =>
		new(ErrorKind.Decoding, "The licensing server's answer could not be read.", inner: inner);
}
