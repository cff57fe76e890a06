using System;

namespace StratumWin.Licensing;

/// <summary>
/// A licensing operation failure any UI can catch and present.
/// </summary>
public sealed partial class LicensingException : Exception
{
	/// <summary>
	/// Lets the UI choose a presentation without parsing the message; only Backend carries a Code.
	/// </summary>
	public enum ErrorKind
	{
		/// <summary>The licensing backend sent a machine-readable code.</summary>
		Backend,

		/// <summary>Could not reach the server.</summary>
		Transport,

		/// <summary>The server was reached but returned an unexpected status.</summary>
		Http,

		/// <summary>A response arrived but was not in the expected shape.</summary>
		Decoding,

		/// <summary>The EULA is missing or its version does not match.</summary>
		EulaUnavailableOrMismatch,

		/// <summary>The licence key is missing.</summary>
		MissingLicenseKey,

		/// <summary>The licence key was obtained but could not be remembered.</summary>
		CredentialWriteFailed,
	}

	/// <summary>
	/// Set once in the constructor; instances are immutable apart from the init-only LicenseType.
	/// </summary>
	public ErrorKind Kind { get; }

	/// <summary>
	/// Null for every kind except Backend, which always sets it through the Backend factory.
	/// </summary>
	public LicensingErrorCode? Code { get; }

	/// <summary>
	/// The HTTP status behind <see cref="ErrorKind.Http"/>, else 0.
	/// </summary>
	public int HttpStatus { get; }

	/// <summary>
	/// The licence type the failure relates to, if any.
	/// </summary>
	public string? LicenseType { get; private init; }

	/// <summary>
	/// Private so that only the factories shown can build one; defaults keep Code null and
	/// HttpStatus 0 unless a caller supplies them.
	/// </summary>
	private LicensingException(ErrorKind kind, string message, LicensingErrorCode? code = null, int httpStatus = 0, Exception? inner = null)
		: base(message, inner)
	{
		Kind = kind;
		Code = code;
		HttpStatus = httpStatus;
	}

	/// <summary>
	/// Backend failures keep the server's code and, when given, the licence type the failure
	/// relates to.
	/// </summary>
	public static LicensingException Backend(LicensingErrorCode code, string message, string? licenseType = null) =>
		new(ErrorKind.Backend, message, code){LicenseType = licenseType};

	/// <summary>
	/// Whether the failure came from the server or the connection to it.
	/// </summary>
	public bool IsServerFailure => Kind is ErrorKind.Transport or ErrorKind.Http or ErrorKind.Decoding or ErrorKind.Backend;
}
