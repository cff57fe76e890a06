namespace App.Strings
{
internal partial class StringTable
{
/// <summary>
/// Reads entry N of the table. The entries the licensing files call lie past 353, and neither their
/// bytes nor their offsets are in this repository, so the read fails with
/// <see cref="HiddenStringUnavailableException"/>.
/// </summary>
private static string Missing(int index) =>
    throw new HiddenStringUnavailableException("StringTable entry " + index);
public static string GetString637() => Missing(637);
public static string GetString638() => Missing(638);
public static string GetString704() => Missing(704);
public static string GetString705() => Missing(705);
public static string GetString706() => Missing(706);
public static string Text718() => Missing(718);
}
}
