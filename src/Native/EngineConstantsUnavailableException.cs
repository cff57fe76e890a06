using System;

namespace StratumWin.Native;

/// <summary>Raised when the engine's constants cannot be read.</summary>
public sealed class EngineConstantsUnavailableException : Exception
{
	/// <summary>
	/// Thrown with only a message when the constants are missing outright; the overload below keeps
	/// the underlying failure as the inner exception.
	/// </summary>
	public EngineConstantsUnavailableException(string message) : base(message)
	{
	}

	public EngineConstantsUnavailableException(string message, Exception inner) : base(message, inner)
	{
	}
}
