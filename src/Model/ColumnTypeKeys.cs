namespace StratumWin.Model;

/// <summary>The engine's storage type keys of a column.</summary>
internal static class ColumnTypeKeys
{
    public const string String = "string";
    public const string Integer = "integer";
    public const string Float = "float";
    public const string Boolean = "boolean";
    public const string Nominal = "nominal";
    public const string Date = "date";
    public const string Time = "time";
}
