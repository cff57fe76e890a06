namespace StratumWin.Native;

/// <summary>What went wrong in a call to a service the program talks to.</summary>
public enum StratumError
{
    /// <summary>The local model service stopped or refused a command.</summary>
    ServiceProcessExited,
}

/// <summary>A failure with its <see cref="StratumError"/> kind.</summary>
public sealed class StratumException : Exception
{
    public StratumError Error { get; }

    public StratumException(StratumError error, string message) : base(message) => Error = error;
}
