using System.Runtime.InteropServices;
using System.Text.Json;
using static StratumWin.Native.StratumNative;

namespace StratumWin.Native;

public sealed partial class Document
{
    [DllImport(Dll, EntryPoint = "stratum_document_run_swaps", CallingConvention = CallingConvention.Cdecl)]
    static extern int DocumentRunSwaps(IntPtr doc);

    [DllImport(Dll, EntryPoint = "stratum_document_take_run_answers", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr DocumentTakeRunAnswers(IntPtr doc);

    /// <summary>
    /// The table under <paramref name="key"/>, made once and cached with this document as its
    /// owner; null when the document holds no such table.
    /// </summary>
    public Dataset? Table(string key)
    {
        if (_tables.TryGetValue(key, out Dataset? cached)) return cached;
        IntPtr handle = DocumentTableHandle(_handle, key);
        if (handle == IntPtr.Zero) return null;
        Dataset table = Dataset.FromHandle(handle);
        table.Owner = this;
        _tables[key] = table;
        return table;
    }

    /// <summary>
    /// Adds a table derived from <paramref name="source"/> (a merge with <paramref name="right"/>,
    /// a stack, …); <paramref name="args"/> is the request JSON, or an object serialized to it.
    /// </summary>
    public (bool Ok, string? Error) AddDerived(Dataset source, string kind, object args, Dataset? right = null) =>
        OpResult(DocumentAddDerived(_handle, source.TableKey, kind,
            args as string ?? JsonSerializer.Serialize(args, Dataset.JsonOpts), right?.Handle ?? IntPtr.Zero));

    /// <summary>
    /// Moves the table under <paramref name="key"/> out into a document of its own; null when the
    /// engine refuses. A cached view of the table follows it to the new document.
    /// </summary>
    public Document? Detach(string key)
    {
        IntPtr handle = DocumentDetachTable(_handle, key);
        if (handle == IntPtr.Zero) return null;
        Document detached = new(handle);
        if (_tables.Remove(key, out Dataset? table))
        {
            detached._tables[key] = table;
            table.Owner = detached;
        }
        return detached;
    }

    /// <summary>
    /// Frees the native document and with it every table it holds; the cached views are marked
    /// released so they are never freed a second time. Later calls do nothing.
    /// </summary>
    public void Dispose()
    {
        if (_handle == IntPtr.Zero) return;
        DocumentFree(_handle);
        _handle = IntPtr.Zero;
        foreach (Dataset table in _tables.Values) table.ForgetHandle();
        _tables.Clear();
    }

    /// <summary>
    /// Reads an op reply <c>{ok, error}</c>: ok, or the localized error (the English one when none
    /// renders). An empty or unreadable reply is a failure with the engine's last error.
    /// </summary>
    internal static (bool Ok, string? Error) OpResult(string? json)
    {
        if (string.IsNullOrEmpty(json)) return (false, LastError() ?? "unknown error");
        try
        {
            var r = JsonSerializer.Deserialize<ColumnOpResult>(json, Dataset.JsonOpts) ?? new ColumnOpResult();
            return r.Ok ? (true, null) : (false, BridgeError.RenderOpMessage(json, Loc.T) ?? r.Error);
        }
        catch (JsonException) { return (false, LastError() ?? "unknown error"); }
    }
}
