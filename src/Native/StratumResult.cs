namespace StratumWin.Native;

/// <summary>An engine answer: a value, or a failure with the detail the engine gave (none when nothing answered).</summary>
public abstract record StratumResult<T>
{
    /// <summary>The engine answered with a value.</summary>
    public sealed record Success(T Value) : StratumResult<T>;

    /// <summary>The engine failed; Detail is null or blank when nothing answered.</summary>
    public sealed record Failure(string? Detail) : StratumResult<T>;
}
