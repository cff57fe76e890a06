namespace App.Strings;

/// <summary>
/// A hidden string was read but its data is not in this repository, so the job that needs it
/// cannot run.
/// </summary>
public sealed class HiddenStringUnavailableException : System.InvalidOperationException
{
    public HiddenStringUnavailableException(string accessor)
        : base(accessor + " reads a hidden string whose data is not in this repository.") { }
}
