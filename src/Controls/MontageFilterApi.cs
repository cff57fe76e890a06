using System.Text.Json;
using StratumWin.Native;

namespace StratumWin.Controls;

/// <summary>The montage filter API — the montage filter (a contract). Every enquiry and action is a JSON read/write over
/// the kernel exports, so this is pure marshalling: no montage knowledge, no behaviour duplicated. The One Codebase rule —
/// the same packets over the wire for every client.</summary>
internal static class MontageFilterApi
{
    /// <summary>
    /// Read options accept property names in any letter case, so the engine's casing never has to
    /// match the DTO names.
    /// </summary>
    static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// Outgoing JSON is camelCase and omits null members, so an unset field of an added button is
    /// never sent as an explicit null.
    /// </summary>
    static readonly JsonSerializerOptions Write = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    /// <summary>Every buttons-and-filters setting on the montage (its buttons, filter fields and their CLOSED choice
    /// options) as one packet. An absent key or an unloaded search yields an empty packet, and the worksheet draws nothing.</summary>
    public static MontageFilterDto Read(nint ds, string montage)
    {
        // TakeString receives the native pointer the engine returned; an empty or null result
        // short-circuits to an empty packet before any parsing.
        var json = StratumNative.TakeString(StratumNative.MontageFilterJsonPtr(ds, montage));
        if (string.IsNullOrEmpty(json)) return new MontageFilterDto();
        // A malformed packet is swallowed and becomes an empty packet, the same result as a
        // missing one, so callers never see a parse exception.
        try { return JsonSerializer.Deserialize<MontageFilterDto>(json, Opts) ?? new MontageFilterDto(); }
        catch { return new MontageFilterDto(); }
    }

    /// <summary>Writes the filter's fields back; false when the kernel refuses them.</summary>
    public static bool Set(nint ds, string montage, List<MontageFilterFieldDto> fields)
        => StratumNative.MontageFilterSet(ds, montage, JsonSerializer.Serialize(fields, Write)) != 0;

    /// <summary>Toggles a single filter-bar pick. The kernel validates it against the closed offer — a key the form never
    /// drew, or a label it never offered, is refused (the contract again).</summary>
    public static bool Pick(nint ds, string montage, string column, string label)
        => StratumNative.MontageFilterPick(ds, montage, column, label) != 0;

    /// <summary>Presses a montage BUTTON: the kernel resolves the index to the server action it fires, HONOURING its
    /// confirm, substituting the filter fields, and running ONLY that action. Returns the lost-update guard's verdict —
    /// 3 = done and refreshed; anything short of that is a reason to REPORT, never to silently redo the press (the
    /// same guard the command form runs). The action runs once for the whole selection, so the count is not needed here.</summary>
    public static int Press(nint ds, string montage, int index)
        => StratumNative.MontageButtonPress(ds, montage, index);

    /// <summary>Adds a montage BUTTON. The kernel validates the descriptor (a blank name, a blank type, an unknown type)
    /// before it touches the change log; a refused add reports back as false and the editor says nothing changed.</summary>
    public static bool Add(nint ds, string montage, object button)
        => StratumNative.MontageButtonAdd(ds, montage, JsonSerializer.Serialize(button, Write)) != 0;

    /// <summary>One filter field re-offered as a FORM FIELD descriptor, or an empty descriptor — the batch runner reads this
    /// to know what to ASK before a render. <c>SelectInput</c> offers the table's DISTINCT values IN LOAD ORDER as the combo's fixed
    /// values (the kernel's SelectDescribeEx, Browse AND options): an enquiry that reads the one column across the load
    /// IS the distinct select. A wide column re-offers IN FULL — the batch runner asks for the count to accept first,
    /// so the restrict resolves over every distinct value, never just those on one screen.</summary>
    public static MontageFilterFieldDto Offer(nint ds, string column)
    {
        // Same contract as Read: empty, null or unparseable JSON all yield an empty field
        // descriptor rather than null or an exception.
        var json = StratumNative.TakeString(StratumNative.MontageFilterColumnOfferPtr(ds, column));
        if (string.IsNullOrEmpty(json)) return new MontageFilterFieldDto();
        // Deserialize can return null for a JSON "null" literal, so the ?? keeps the return value
        // non-null.
        try { return JsonSerializer.Deserialize<MontageFilterFieldDto>(json, Opts) ?? new MontageFilterFieldDto(); }
        catch { return new MontageFilterFieldDto(); }
    }

    /// <summary>Removes the montage button at an index — honoured the SAME way: recorded straight away by a designer,
    /// queued in the same order to route for approval by anyone else.</summary>
    public static bool Remove(nint ds, string montage, int index)
        => StratumNative.MontageButtonRemove(ds, montage, index) != 0;

    /// <summary>The Button(n) caption for the named montage — empty means the control leaves its placeholder alone.</summary>
    public static string Caption(nint ds, string montage)
        => StratumNative.TakeString(StratumNative.MontageFilterCaptionPtr(ds, montage)) ?? "";
}
