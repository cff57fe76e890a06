/*
 * Saves an observation as text in a file under the local application data folder, or under
 * DirectoryOverride when that is set. Save formats the value and writes its UTF-8 bytes through
 * AtomicFile. Describe maps a result state to string-table text.
 */
using System;
using System.IO;
using System.Text;
using App.Strings;
using StratumWin.Storage;

namespace A;

internal static partial class ObservationFile
{
    private static string? directoryOverride;
    internal static string DirectoryOverride { get => directoryOverride!; set => directoryOverride = value; }
    /// <summary>
    /// The local application data folder joined with a string-table folder name is used only when
    /// DirectoryOverride is null. FilePath reads this property each time, so setting the override
    /// also changes where later saves go.
    /// </summary>
    private static string Directory => DirectoryOverride ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.GetString132());

    internal const string ObservationFileName = "signature-observation.txt";

    internal static string FilePath => Path.Combine(Directory, StringTable.GetString663());

    /// <summary>
    /// Writes the observation; failures are silently ignored.
    /// </summary>
    /// <param name="v">The instance to operate on.</param>
    internal static void Save(A.p v)
    {
        // UTF8Encoding(false) writes no byte-order mark. The empty catch swallows every exception,
        // including any from Format, so the caller never learns whether the file was written.
        try { AtomicFile.Write(FilePath, new UTF8Encoding(false).GetBytes(Format(v))); }
        catch { }
    }

    /// <summary>
    /// For Success, the nullable PinMatches picks one of three texts: one for true, one for false,
    /// and one when it has no value. Any state not listed gets the default text.
    /// </summary>
    private static string Describe(A.P v) => v.State switch
    {
        A.o.Success => v.PinMatches is { } k ? k ? StringTable.GetString690() : StringTable.GetString691() : StringTable.GetString692(),
        A.o.NotSigned => StringTable.GetString693(),
        A.o.KeyUnknown => StringTable.GetString694(),
        A.o.Malformed => StringTable.GetString695(),
        A.o.NetworkError => StringTable.GetString696(),
        A.o.NoCadence => StringTable.GetString697(),
        A.o.Pending => StringTable.GetString698(),
        A.o.NoKey => StringTable.GetString699(),
        _ => StringTable.GetString700(),
    };
}
