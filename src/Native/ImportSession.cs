/*
 * Owns a native import session and the objects that describe it as JSON. Open starts a session on
 * a file and returns null when the bridge gives back no handle. Analysis and builds then send a
 * camelCase JSON config against that handle, and the text encoding can be read or set between
 * builds. Failed analysis, build and encoding changes raise InvalidOperationException with the
 * bridge's last error. ImportConfig keeps the delimiter and header-row rules as its properties are
 * set, and ImportColumnConfig notifies bound views of changes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using StratumWin.Model;

namespace StratumWin.Native;

/// <summary>
/// The staged import — a handle to a native session, owned here.
///
/// Open it once, analyse against it, build against it, adjust the encoding and build
/// again.
/// </summary>
public sealed class ImportSession : IDisposable
{
    /// <summary>
    /// Zero once Dispose has closed the session.
    /// </summary>
    private nint _handle;

    private ImportSession(nint handle) { _handle = handle; }

    public static ImportSession? Open(string path)
    {
        var handle = StratumNative.ImportOpen(path);
        return handle == nint.Zero ? null : new ImportSession(handle);
    }

    /// <summary>JSON for the analysis and build.</summary>
    public static string Serialize(ImportConfig config) =>
        JsonSerializer.Serialize(config, Opts);

    public ImportAnalysis AnalyzeJson(string configJson)
    {
        // The analysis arrives as a native string read through StratumNative.TakeString; null or
        // empty means the call failed.
        var json = StratumNative.TakeString(StratumNative.ImportSessionAnalyzePtr(_handle, configJson));
        if (string.IsNullOrEmpty(json))
        {
            throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
        }
        // A JSON body of null falls back to an empty analysis rather than null.
        return JsonSerializer.Deserialize<ImportAnalysis>(json, Opts) ?? new ImportAnalysis();
    }

    /// <summary>
    /// Serializes with the same options as Serialize, so JSON a caller sends to AnalyzeJson matches
    /// what is built here for one config.
    /// </summary>
    public Dataset Build(ImportConfig config) => BuildJson(Serialize(config));

    public Dataset BuildJson(string json)
    {
        var handle = StratumNative.ImportSessionBuildPtr(_handle, json);
        if (handle == nint.Zero)
        {
            throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
        }
        return Dataset.FromHandle(handle);
    }

    /// <summary>
    /// Falls back to "utf-8" when the bridge returns no string.
    /// </summary>
    public string Encoding =>
        StratumNative.TakeString(StratumNative.ImportSessionEncodingPtr(_handle)) ?? "utf-8";

    public void SetEncoding(string encoding)
    {
        if (StratumNative.ImportSessionSetEncoding(_handle, encoding) == 0)
        {
            throw new InvalidOperationException(StratumNative.LastError() ?? "unknown error");
        }
    }

    // Read once: the answer never changes, and every open of either dialog would
    // otherwise cross the bridge for it.
    private static IReadOnlyList<TextEncodingChoice>? _encodings;

    /// <summary>
    /// Filled on first read; an empty answer from the bridge is cached too, as an empty list.
    /// </summary>
    public static IReadOnlyList<TextEncodingChoice> TextEncodings =>
        _encodings ??= ReadEncodings();

    private static IReadOnlyList<TextEncodingChoice> ReadEncodings()
    {
        var json = StratumNative.TakeString(StratumNative.ImportTextEncodingsPtr());
        if (string.IsNullOrEmpty(json))
        {
            return Array.Empty<TextEncodingChoice>();
        }
        return JsonSerializer.Deserialize<List<TextEncodingChoice>>(json, Opts) ?? new();
    }

    public void Dispose()
    {
        // Closes at most once: the handle is cleared, so a second Dispose does nothing.
        if (_handle != nint.Zero)
        {
            StratumNative.ImportClose(_handle);
            _handle = nint.Zero;
        }
    }

    /// <summary>
    /// Writes property names in camelCase, so Delimiter goes out as "delimiter", and reads names in
    /// any case.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// One choice in the encoding dialogs.
    /// </summary>
    public sealed record TextEncodingChoice(string Id, string Name);
}

/// <summary>
/// The import configuration, as the native call expects it.
///
/// The bridge takes this as JSON, so the same object drives the preview and the build.
/// </summary>
public sealed class ImportConfig
{
    public string Delimiter
    {
        get => _delimiter;
        set
        {
            // Both rules are asked with the old delimiter before it is replaced; assigning first
            // would compare the new value with itself.
            var turnOn = ImportDelimiterRules.ShouldTurnOnConsecutiveDelimiters(_delimiter, value);
            var turnOff = ImportDelimiterRules.ShouldTurnOffConsecutiveDelimiters(_delimiter, value, _consecutiveIsImplied);
            _delimiter = value;
            // Switching on marks the option as implied, so a later delimiter change may switch it
            // off again. If both rules answer true, this step runs first and the next undoes it,
            // leaving the option off.
            if (turnOn && !_consecutiveDelimiters)
            {
                _consecutiveDelimiters = true;
                _consecutiveIsImplied = true;
            }
            // Only an option that is on is turned off, and clearing it also drops the implied
            // mark.
            if (turnOff && _consecutiveDelimiters)
            {
                _consecutiveDelimiters = false;
                _consecutiveIsImplied = false;
            }
        }
    }

    // The binding. The one UI behaviour that has to live in the model rather than be
    // recomputed at each read — it carries state from one delimiter to the next.
    private string _delimiter = "";
    private bool _consecutiveDelimiters;
    private bool _consecutiveIsImplied;

    public bool ConsecutiveDelimiters
    {
        get => _consecutiveDelimiters;
        // Any direct set counts as the user's choice, so the implied mark is cleared.
        set { _consecutiveDelimiters = value; _consecutiveIsImplied = false; }
    }
    public string TextQualifier { get; set; } = "Double Quote";
    public List<string> MissingMarkers { get; set; } = new();

    public int SkipLines { get; set; }
    public bool MaxLinesEnabled { get; set; }

    public int MaxLinesValue { get; set; } = 10000;
    public int PreviewLines { get; set; } = 20;

    /// <summary>
    /// Starts as "," when the current culture writes decimals with a comma, otherwise as "."; any
    /// other separator a culture uses becomes ".".
    /// </summary>
    public string DecimalSeparator { get; set; } =
        System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == "," ? "," : ".";

    public string DateFormat { get; set; } = "mm/dd/yyyy";

    private int _headerRows = 1;
    public int NameRow { get; set; } = 1;

    public int HeaderRows
    {
        get => _headerRows;
        set
        {
            _headerRows = value;
            // NameRow is re-fitted each time HeaderRows changes, so a caller that sets NameRow and
            // then HeaderRows may find NameRow adjusted.
            NameRow = ImportHeaderRows.NameRowFitting(NameRow, value);
        }
    }

    public int RowDescrCols { get; set; }
    public List<ImportColumnConfig> ColumnConfigs { get; set; } = new();

    // ===== FIXED-WIDTH COLUMN BREAKS =====
    public List<int> ColumnBreaks { get; set; } = new();
    /// <summary>
    /// Null until AdoptColumns copies the analysed breaks in.
    /// </summary>
    public List<int>? PreviousBreaks { get; set; }

    public void AdoptColumns(ImportAnalysis analysis)
    {
        // The column list is taken by reference and shared with the analysis. The breaks are
        // copied into a new list, and a null list from the analysis becomes an empty one.
        ColumnConfigs = analysis.ColumnConfigs;
        PreviousBreaks = new List<int>(analysis.ColumnBreaks ?? new List<int>());
    }

    public string FieldLayout { get; set; } = "";
}

/// <summary>
/// One column of the import, with its UI state.
/// </summary>
public sealed class ImportColumnConfig : System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public int Id { get; set; }

    private string _name = "";
    public string Name { get => _name; set => Set(ref _name, value); }

    public string? HeaderName { get; set; }

    private bool _include = true;
    public bool Include { get => _include; set => Set(ref _include, value); }

    private string _type = "Text";
    /// <summary>
    /// A changed type also raises a notice for RoleBadge.
    /// </summary>
    public string Type { get => _type; set { if (Set(ref _type, value)) OnChanged(nameof(RoleBadge)); } }

    private bool _isTypeOverridden;
    public bool IsTypeOverridden
    {
        get => _isTypeOverridden;
        set { if (Set(ref _isTypeOverridden, value)) OnChanged(nameof(RoleBadge)); }
    }

    private bool _isIdentifier;
    public bool IsIdentifier
    {
        get => _isIdentifier;
        set { if (Set(ref _isIdentifier, value)) OnChanged(nameof(RoleBadge)); }
    }

    /// <summary>
    /// One-based for display: Id 0 shows as 1.
    /// </summary>
    public int Number => Id + 1;

    /// <summary>
    /// Identifier takes precedence: an identifier column shows the ID label even when its type is
    /// overridden. An overridden non-identifier shows nothing, and all others show the Auto label.
    /// </summary>
    public string RoleBadge =>
        IsIdentifier ? Loc.T("ID") :
        IsTypeOverridden ? "" :
        Loc.T("Auto");

    private void OnChanged(string name) =>
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));

    /// <summary>
    /// Returns whether the value changed; an equal value raises no notice, and the caller's member
    /// name becomes the property name in the notice.
    /// </summary>
    private bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnChanged(name);
        return true;
    }
}

public sealed class ImportAnalysis
{
    public string Delimiter { get; set; } = "";
    public List<ImportColumnConfig> ColumnConfigs { get; set; } = new();
    public List<List<string>> PreviewRows { get; set; } = new();
    public string? DateFormat { get; set; }
    public string? DecimalSeparator { get; set; }

    // What the preview's decimal example shows: the raw token, and how this
    // separator reads it.
    public string? DecimalExampleRaw { get; set; }
    public string? DecimalExampleParsed { get; set; }

    // ===== FIXED-WIDTH COLUMN BREAKS =====
    public List<int> ColumnBreaks { get; set; } = new();
    public bool ConsecutiveDelimiters { get; set; }

    /// <summary>
    /// Stay null when the analysis JSON has no value for them.
    /// </summary>
    public int? DetectedSkipLines { get; set; }
    public int? DetectedHeaderRows { get; set; }

    public List<string> RulerLines { get; set; } = new();

    public string FieldLayout { get; set; } = "";
}
