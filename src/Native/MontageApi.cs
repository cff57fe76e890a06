/*
 * Wraps the native montage entry points of the StratumBridge library in managed methods that
 * forward their arguments to private DllImport declarations and convert what comes back. Integer
 * results become bools by testing for nonzero, and returned string pointers pass through Take,
 * which copies the UTF-8 text and then frees the native buffer. JSON text is parsed into private
 * DTO classes and mapped onto the public montage types. Empty or unparseable answers usually
 * become null, an empty list or an Empty instance, but Card, TablePane and Table let a
 * JsonException reach the caller. The only shared state is the static reference to the registered
 * table-measuring delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native;

/// <summary>
/// The P/Invoke boundary to the shared Montage geometry under Windows: the native
/// `StratumBridge` library, returning UTF-8 string pointers (mostly JSON) that are
/// freed through the library. Montage geometry, hit-testing, divider ratios and the
/// nested-montage checks are computed natively; this holder just consumes the DTOs
/// and hands gestures back.
/// </summary>
public static class MontageApi
{
    /// <summary>
    /// Every DllImport in this class names this constant, so all entry points bind to the same
    /// native module.
    /// </summary>
    private const string Dll = "StratumBridge";
    /// <summary>
    /// All imports use this convention, but the callback delegate below names
    /// CallingConvention.Cdecl directly. Changing this constant alone would therefore leave the
    /// imports and the callback on different conventions.
    /// </summary>
    private const CallingConvention Cc = CallingConvention.Cdecl;

    /// <summary>
    /// Take is the only caller, and it calls this after the text has been copied. No managed code
    /// reads the buffer once it has been freed.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = Cc)]
    private static extern void StringFree(IntPtr ptr);

    //
    // Geometry
    //

    [DllImport(Dll, EntryPoint = "stratum_montage_layout_json", CallingConvention = Cc)]
    private static extern IntPtr LayoutJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        double x,
        double y,
        double w,
        double hh);

    [DllImport(Dll, EntryPoint = "stratum_montage_canvas_json", CallingConvention = Cc)]
    private static extern IntPtr CanvasJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_card_layout_json", CallingConvention = Cc)]
    private static extern IntPtr CardLayoutJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect,
        double cardWidth,
        double cardHeight);

    /// <summary>
    /// Returns plain text rather than JSON. PaneAt maps an empty result, including a null pointer,
    /// to null.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_pane_at", CallingConvention = Cc)]
    private static extern IntPtr PaneAtPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        double x,
        double y,
        double w,
        double hh,
        double px,
        double py);

    /// <summary>
    /// Returns one JSON object shaped like DividerDto. DividerAt can therefore reuse the same
    /// Divider mapping that full layouts use.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_divider_at_json", CallingConvention = Cc)]
    private static extern IntPtr DividerAtJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        double x,
        double y,
        double w,
        double hh,
        double px,
        double py);

    /// <summary>
    /// Takes no handle argument, unlike the other geometry imports, so DropEdge can be called
    /// without one.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_drop_edge", CallingConvention = Cc)]
    private static extern IntPtr DropEdgePtr(double rx, double ry, double rw, double rh, double px, double py);

    [DllImport(Dll, EntryPoint = "stratum_montage_proposed_ratio", CallingConvention = Cc)]
    private static extern double ProposedRatioRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        double x,
        double y,
        double w,
        double hh,
        double px,
        double py);

    /// <summary>
    /// This and the next two queries return an int. Their wrappers treat any nonzero value as true,
    /// not only 1.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_is_shown_in_sidebar", CallingConvention = Cc)]
    private static extern int IsShownInSidebarRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    [DllImport(Dll, EntryPoint = "stratum_analysis_is_montage_placeholder", CallingConvention = Cc)]
    private static extern int IsPlaceholderRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    [DllImport(Dll, EntryPoint = "stratum_analysis_can_be_montage_pane", CallingConvention = Cc)]
    private static extern int CanBePaneRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// The returned text is freed by Take, and MontageOf turns empty text into null.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_montage_of", CallingConvention = Cc)]
    private static extern IntPtr MontageOfPtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

    /// <summary>
    /// Pointer result, handled like MontageOfPtr: freed by Take, and null when the text is empty.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_pane_showing", CallingConvention = Cc)]
    private static extern IntPtr PaneShowingPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    /// <summary>
    /// Returns a JSON array whose entries are read as RefDto. Only Id and Title are kept from each
    /// entry.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_dataset_montages_json", CallingConvention = Cc)]
    private static extern IntPtr MontagesJson(IntPtr h);

    //
    // Editing
    //

    [DllImport(Dll, EntryPoint = "stratum_montage_can_create", CallingConvention = Cc)]
    private static extern int CanCreateRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string target,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dropped,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Takes the same arguments in the same order as CanCreateRaw. A caller can check with
    /// CanCreate and then call Create with identical values, and the returned text becomes Create's
    /// result, or null when empty.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_create", CallingConvention = Cc)]
    private static extern IntPtr CreatePtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string target,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string dropped,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Each editing action is imported as a can_ query plus an action with identical parameters.
    /// Both return an int flag here, so CanInsert and Insert differ only in which entry point they
    /// reach.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_insert", CallingConvention = Cc)]
    private static extern int CanInsertRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// The int result is read as success when nonzero by Insert.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_insert", CallingConvention = Cc)]
    private static extern int InsertRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Same pairing as insert: CanAdd and Add pass the same three strings after the handle.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_add", CallingConvention = Cc)]
    private static extern int CanAddRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_add", CallingConvention = Cc)]
    private static extern int AddRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Returns a JSON array of strings, which Partners parses into a List&lt;string&gt;.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_partners_json", CallingConvention = Cc)]
    private static extern IntPtr PartnersJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Also returns a JSON array of strings. Its optional id is the only nullable string argument.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_split_candidates_json", CallingConvention = Cc)]
    private static extern IntPtr SplitCandidatesJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Paired with MovePaneRaw below, with identical arguments. The pane is placed relative to
    /// beside on the given edge.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_move_pane", CallingConvention = Cc)]
    private static extern int CanMovePaneRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string beside,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_move_pane", CallingConvention = Cc)]
    private static extern int MovePaneRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string beside,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string edge,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_set_ratio", CallingConvention = Cc)]
    private static extern double SetRatioRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string split,
        double ratio,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// position is an int flag. CanTakeOut and TakeOut send 1 when after is true and 0 otherwise,
    /// and they send an empty string when target is null.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_take_out", CallingConvention = Cc)]
    private static extern int CanTakeOutRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string target,
        int position);

    /// <summary>
    /// Same arguments as CanTakeOutRaw, but it returns text. TakeOut maps empty text to null.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_take_out", CallingConvention = Cc)]
    private static extern IntPtr TakeOutPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string target,
        int position);

    /// <summary>
    /// Text result, mapped to null when empty by DissolvedInto.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_dissolved_into", CallingConvention = Cc)]
    private static extern IntPtr DissolvedIntoPtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    /// <summary>
    /// Getter and setter below share an int flag encoding: nonzero reads as true, and the setter
    /// sends 1 or 0.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_panel_letters", CallingConvention = Cc)]
    private static extern int PanelLettersRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    [DllImport(Dll, EntryPoint = "stratum_montage_set_panel_letters", CallingConvention = Cc)]
    private static extern void SetPanelLettersRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int on);

    /// <summary>
    /// Title is the one text getter whose empty result is not turned into null. See Title below.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_title", CallingConvention = Cc)]
    private static extern IntPtr TitlePtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    [DllImport(Dll, EntryPoint = "stratum_montage_set_title", CallingConvention = Cc)]
    private static extern void SetTitleRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    /// <summary>
    /// The setter below receives an empty string when the managed caller passes a null pane.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_selected_pane", CallingConvention = Cc)]
    private static extern IntPtr SelectedPanePtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    [DllImport(Dll, EntryPoint = "stratum_montage_set_selected_pane", CallingConvention = Cc)]
    private static extern void SetSelectedPaneRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane);

    /// <summary>
    /// Same int flag encoding as the panel-letter pair.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_inspector_on_montage", CallingConvention = Cc)]
    private static extern int InspectorOnMontageRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    [DllImport(Dll, EntryPoint = "stratum_montage_set_inspector_on_montage", CallingConvention = Cc)]
    private static extern void SetInspectorOnMontageRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int on);

    [DllImport(Dll, EntryPoint = "stratum_montage_inspector_pane", CallingConvention = Cc)]
    private static extern IntPtr InspectorPanePtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    /// <summary>
    /// Returns a JSON object read as TabsDto.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_tabs_json", CallingConvention = Cc)]
    private static extern IntPtr TabsJson(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    /// <summary>
    /// Raw count. PageCount raises anything below 1 up to 1.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_page_count", CallingConvention = Cc)]
    private static extern int PageCountRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? id);

    /// <summary>
    /// CanAddTab sends an empty string in place of a null card.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_add_tab", CallingConvention = Cc)]
    private static extern int CanAddTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Here title comes before prefAspect, while the public AddTab takes prefAspect first and title
    /// last with a default of "". AddTab swaps them when calling.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_add_tab", CallingConvention = Cc)]
    private static extern IntPtr AddTabPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// tab may be null here. Its public wrapper forwards it unchanged.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_select_tab", CallingConvention = Cc)]
    private static extern int SelectTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab);

    [DllImport(Dll, EntryPoint = "stratum_montage_rename_tab", CallingConvention = Cc)]
    private static extern int RenameTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title);

    /// <summary>
    /// index is forwarded as given, with no range check on the managed side.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_move_tab", CallingConvention = Cc)]
    private static extern int CanMoveTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        int index);

    [DllImport(Dll, EntryPoint = "stratum_montage_move_tab", CallingConvention = Cc)]
    private static extern int MoveTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        int index);

    /// <summary>
    /// Can/do pair with identical arguments, like the editing pairs above.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_delete_tab", CallingConvention = Cc)]
    private static extern int CanDeleteTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab);

    [DllImport(Dll, EntryPoint = "stratum_montage_delete_tab", CallingConvention = Cc)]
    private static extern int DeleteTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab);

    /// <summary>
    /// Here the tab argument comes after card, which differs from the pane-oriented tab calls
    /// below.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_add_to_tab", CallingConvention = Cc)]
    private static extern int CanAddToTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_add_to_tab", CallingConvention = Cc)]
    private static extern int AddToTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_can_move_pane_to_tab", CallingConvention = Cc)]
    private static extern int CanMovePaneToTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_move_pane_to_tab", CallingConvention = Cc)]
    private static extern int MovePaneToTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? tab,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Unlike MovePaneToTab, this action returns text. MovePaneToNewTab maps empty text to null.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_can_move_pane_to_new_tab", CallingConvention = Cc)]
    private static extern int CanMovePaneToNewTabRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_move_pane_to_new_tab", CallingConvention = Cc)]
    private static extern IntPtr MovePaneToNewTabPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Returns a JSON array read as TabTargetDto entries.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_pane_tab_targets_json", CallingConvention = Cc)]
    private static extern IntPtr PaneTabTargetsJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string pane,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Text result, null when empty in RevealCard.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_reveal_card", CallingConvention = Cc)]
    private static extern IntPtr RevealCardPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card);

    /// <summary>
    /// Same JSON shape as the whole-montage layout, with a page index added. Both are parsed
    /// through LayoutDto and Info.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_page_layout_json", CallingConvention = Cc)]
    private static extern IntPtr PageLayoutJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int page,
        double x,
        double y,
        double w,
        double hh);

    /// <summary>
    /// The double result is returned by PageTableScaleIn without any adjustment.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_page_table_scale_in", CallingConvention = Cc)]
    private static extern double PageTableScaleInRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int page,
        double width,
        double height);

    /// <summary>
    /// Text result, null when empty. The _in variant below takes explicit width and height instead
    /// of prefAspect.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_page_table_overflow", CallingConvention = Cc)]
    private static extern IntPtr PageTableOverflowPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int page,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_page_table_overflow_in", CallingConvention = Cc)]
    private static extern IntPtr PageTableOverflowInPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        int page,
        double width,
        double height);

    /// Host-provided text measurement for the table card: measures the UTF-8
    /// text at `textUtf8` at the given size, weight and mono flag, and returns
    /// its bounds through the four out-parameters. The native side keeps the
    /// raw function pointer, so the registered delegate is held in a static
    /// field to keep it from being collected.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TableMeasureDelegate(
        IntPtr textUtf8,
        double size,
        int weight,
        int mono,
        out double x,
        out double y,
        out double w,
        out double h);

    /// <summary>
    /// Called only from RegisterTableMeasurer. The delegate is marshalled to a native function
    /// pointer along with the two per-point factors.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_table_register", CallingConvention = Cc)]
    private static extern void RegisterTableRaw(
        TableMeasureDelegate measure,
        double lineHeightPerPoint,
        double pValueBarPerPoint);

    /// <summary>
    /// May return the literal text "null", which TablePane checks for before parsing.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_table_pane_json", CallingConvention = Cc)]
    private static extern IntPtr TablePaneJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Also may yield "null", which Table treats the same as empty text.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_table_json", CallingConvention = Cc)]
    private static extern IntPtr TableJson(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? card);

    /// <summary>
    /// Int flag, read as success when nonzero by SetTable.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_set_table", CallingConvention = Cc)]
    private static extern int SetTableRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string key,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    /// <summary>
    /// Double result, forwarded without change by TableScale. The _in form below takes an id and
    /// explicit size instead of a card and prefAspect.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_table_scale", CallingConvention = Cc)]
    private static extern double TableScaleRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_table_scale_in", CallingConvention = Cc)]
    private static extern double TableScaleInRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        double width,
        double height);

    /// <summary>
    /// Text result, null when empty in TableOverflow.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_table_overflow", CallingConvention = Cc)]
    private static extern IntPtr TableOverflowPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

    [DllImport(Dll, EntryPoint = "stratum_montage_table_overflow_in", CallingConvention = Cc)]
    private static extern IntPtr TableOverflowInPtr(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? id,
        double width,
        double height);

    /// <summary>
    /// May return the literal "null". Card checks for it before parsing.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_card_json", CallingConvention = Cc)]
    private static extern IntPtr CardJson(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? card);

    /// <summary>
    /// This IntPtr is handed to the caller as is, not through Take, so this class neither reads it
    /// nor frees it.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_card_home_table", CallingConvention = Cc)]
    private static extern IntPtr CardHomeTableRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? card);

    /// <summary>
    /// Nonzero means true in IsTablePane.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_analysis_is_montage_table_pane", CallingConvention = Cc)]
    private static extern int IsTablePaneRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string? card);

    /// <summary>
    /// horizontal and vertical are passed through verbatim, with no validation on this side.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stratum_montage_pane_alignment_set", CallingConvention = Cc)]
    private static extern int SetTableAlignmentRaw(
        IntPtr h,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string? card,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string horizontal,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string vertical);

    /// <summary>
    /// Every deserialization in this class uses these options. Case-insensitive matching lets a
    /// JSON key such as "panes" fill the Panes property.
    /// </summary>
    private static readonly JsonSerializerOptions Opts = new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true
    };

    /// <summary>
    /// A null pointer yields "" without calling StringFree. Otherwise the text is copied first and
    /// the finally block frees the buffer even if decoding throws, so each pointer given to Take
    /// once is freed once. Callers must not use the pointer after passing it here.
    /// </summary>
    private static string Take(IntPtr p)
    {
        if (p == IntPtr.Zero) return "";
        // PtrToStringUTF8 reads up to the first zero byte. The ?? maps its nullable result to "".
        try { return Marshal.PtrToStringUTF8(p) ?? ""; }
        finally { StringFree(p); }
    }

    /// <summary>
    /// One pane entry of the layout JSON. The property initializers keep a missing key from leaving
    /// a null, so Info can read Rect.Length directly.
    /// </summary>
    private sealed class PaneDto
    {
        public string Pane { get; set; } = "";
        public string Card { get; set; } = "";
        /// <summary>
        /// Info keeps the pane only when this holds exactly four numbers. An absent key leaves it
        /// empty, and the pane is dropped.
        /// </summary>
        public double[] Rect { get; set; } = Array.Empty<double>();
        /// <summary>
        /// Passed through as the last MontagePane argument. A missing key gives "".
        /// </summary>
        public string Letter { get; set; } = "";
    }

    /// <summary>
    /// One divider entry, used both inside LayoutDto and alone by DividerAt.
    /// </summary>
    private sealed class DividerDto
    {
        public string Split { get; set; } = "";
        /// <summary>
        /// Only the exact, case-sensitive text "horizontal" gives true in Divider. "Horizontal" or
        /// any other value gives false.
        /// </summary>
        public string Axis { get; set; } = "";
        public double[] Rect { get; set; } = Array.Empty<double>();
    }

    private sealed class SlotDto
    {
        /// <summary>
        /// Passed unchanged as the first MontageSlot argument.
        /// </summary>
        public string Slot { get; set; } = "";
        public double[] Rect { get; set; } = Array.Empty<double>();
    }

    private sealed class LayoutDto
    {
        /// <summary>
        /// These lists start empty, so a layout JSON lacking a key still maps cleanly, with that
        /// part empty.
        /// </summary>
        public List<PaneDto> Panes { get; set; } = new();
        public List<DividerDto> Dividers { get; set; } = new();
        /// <summary>
        /// A missing key leaves false, which Info forwards as the third constructor argument.
        /// </summary>
        public bool Letters { get; set; }
        /// <summary>
        /// Filled like the other lists, but Info assigns the result through an object initializer
        /// rather than the constructor.
        /// </summary>
        public List<SlotDto> Slots { get; set; } = new();
    }

    private sealed class CardLayoutDto
    {
        public LayoutDto Layout { get; set; } = new();
        public double Width { get; set; }
        public double Height { get; set; }
        public double Scale { get; set; }
        public double TableScale { get; set; }
    }

    private sealed class CanvasDto
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public string Aspect { get; set; } = "";
    }

    /// <summary>
    /// Entry of the montage list. Id and Title become a MontageRef.
    /// </summary>
    private sealed class RefDto
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
    }

    private sealed class TabDto
    {
        public string Id { get; set; } = "";
        public string Title { get; set; } = "";
        /// <summary>
        /// Name and Title are separate fields and both go to MontageTabInfo unchanged.
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Forwarded as the tab's card list in MontageTabInfo.
        /// </summary>
        public List<string> Cards { get; set; } = new();
    }

    private sealed class TabsDto
    {
        public bool Tabbed { get; set; }
        /// <summary>
        /// Forwarded without any range check against the Tabs count.
        /// </summary>
        public int Selected { get; set; }
        /// <summary>
        /// Defaults to 1 when the key is absent. Tabs also clamps a present 0 or negative value up
        /// to 1.
        /// </summary>
        public int PageCount { get; set; } = 1;
        public List<TabDto> Tabs { get; set; } = new();
    }

    private sealed class TabTargetDto
    {
        public string Tab { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// A missing key leaves false.
        /// </summary>
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Positional record, so System.Text.Json binds keys to the constructor parameters. A missing
    /// AlignX or AlignY takes its 0.0 default. Other missing keys take their type's default, which
    /// is null for the strings and the list and zero for the numbers.
    /// </summary>
    private sealed record TablePaneDto(
        string Title,
        string Caption,
        List<MontageTableChoice> Choices,
        string Selected,
        double Width,
        double Height,
        int RowCount,
        bool Overflows,
        double FontSize,
        double TitleFontSize,
        double Inset,
        double Spacing,
        double AlignX = 0.0,
        double AlignY = 0.0);

    /// <summary>
    /// Returns null unless Rect holds exactly four values. Info and DividerAt both use it, so the
    /// length rule and the "horizontal" test apply the same way to a lone divider and to dividers
    /// inside a layout.
    /// </summary>
    private static MontageDivider? Divider(DividerDto d)
        => d.Rect.Length == 4
            ? new MontageDivider(d.Split, d.Axis == "horizontal", d.Rect[0], d.Rect[1], d.Rect[2], d.Rect[3])
            : null;

    //
    // Geometry
    //

    public static MontageLayoutInfo Layout(IntPtr h, string id, double x, double y, double w, double hh)
    {
        // Take has already freed the native text by the next line, so none of the early returns
        // can leave it allocated.
        var p = Take(LayoutJson(h, id, x, y, w, hh));
        // Empty text and the literal "{}" both give MontageLayoutInfo.Empty without parsing.
        if (p.Length == 0 || p == "{}") return MontageLayoutInfo.Empty;
        try
        {
            // A JSON null parses to a null DTO, which also gives Empty.
            var d = JsonSerializer.Deserialize<LayoutDto>(p, Opts);
            return d is null ? MontageLayoutInfo.Empty : Info(d);
        }
        catch (JsonException) { return MontageLayoutInfo.Empty; }
    }

    /// <summary>
    /// Builds the public layout from a parsed DTO. Any pane, divider or slot whose Rect is not four
    /// long is dropped rather than failing the whole layout; for example, pane rects of lengths 4
    /// and 3 yield one MontagePane. Layout and PageLayout both use this method.
    /// </summary>
    private static MontageLayoutInfo Info(LayoutDto d)
    {
        var panes = new List<MontagePane>();
        // Rect[0] through Rect[3] become the four numeric constructor arguments in that order.
        foreach (var pn in d.Panes)
            if (pn.Rect.Length == 4)
                panes.Add(new MontagePane(pn.Pane, pn.Card, pn.Rect[0], pn.Rect[1], pn.Rect[2], pn.Rect[3], pn.Letter));
        var dividers = new List<MontageDivider>();
        foreach (var dv in d.Dividers)
            if (Divider(dv) is { } v) dividers.Add(v);
        var slots = new List<MontageSlot>();
        foreach (var s in d.Slots)
            if (s.Rect.Length == 4)
                slots.Add(new MontageSlot(s.Slot, s.Rect[0], s.Rect[1], s.Rect[2], s.Rect[3]));
        // Slots are set after construction by the initializer, not passed to the constructor.
        return new MontageLayoutInfo(panes, dividers, d.Letters) { Slots = slots };
    }

    public static string? PaneAt(IntPtr h, string id, double x, double y, double w, double hh, double px, double py)
    {
        // Take frees the returned text. An empty string, including from a null pointer, becomes
        // null.
        var s = Take(PaneAtPtr(h, id, x, y, w, hh, px, py));
        return s.Length > 0 ? s : null;
    }

    public static MontageDivider? DividerAt(IntPtr h, string id, double x, double y, double w, double hh, double px, double py)
    {
        var s = Take(DividerAtJson(h, id, x, y, w, hh, px, py));
        // No text means no divider at that point, so no parse is attempted.
        if (s.Length == 0) return null;
        try
        {
            var d = JsonSerializer.Deserialize<DividerDto>(s, Opts);
            // Malformed JSON is caught below and also gives null.
            return d is null ? null : Divider(d);
        }
        catch (JsonException) { return null; }
    }

    public static string? DropEdge(double rx, double ry, double rw, double rh, double px, double py)
    {
        // Works like PaneAt, but no handle is involved.
        var s = Take(DropEdgePtr(rx, ry, rw, rh, px, py));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// Any nonzero int counts as true.
    /// </summary>
    public static bool IsShownInSidebar(IntPtr h, string id) => IsShownInSidebarRaw(h, id) != 0;

    public static bool IsPlaceholder(IntPtr h, string id) => IsPlaceholderRaw(h, id) != 0;

    public static bool CanBePane(IntPtr h, string id) => CanBePaneRaw(h, id) != 0;

    public static string? MontageOf(IntPtr h, string id)
    {
        // Empty text becomes null, so callers test against null rather than "".
        var s = Take(MontageOfPtr(h, id));
        return s.Length > 0 ? s : null;
    }

    public static string? PaneShowing(IntPtr h, string montage, string card)
    {
        var s = Take(PaneShowingPtr(h, montage, card));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// Returns a new list on each call. An empty pointer, malformed JSON or a JSON null all give an
    /// empty list.
    /// </summary>
    public static List<MontageRef> Montages(IntPtr h)
    {
        var list = new List<MontageRef>();
        var p = Take(MontagesJson(h));
        if (p.Length == 0) return list;
        try
        {
            // Deserialize finishes before the loop starts, so a JsonException leaves the list
            // empty rather than half filled.
            foreach (var r in JsonSerializer.Deserialize<List<RefDto>>(p, Opts) ?? new List<RefDto>())
                list.Add(new MontageRef(r.Id, r.Title));
        }
        catch (JsonException) { }
        return list;
    }

    //
    // Editing
    //

    public static bool CanCreate(IntPtr h, string target, string dropped, string edge, string prefAspect)
        => CanCreateRaw(h, target, dropped, edge, prefAspect) != 0;

    public static string? Create(IntPtr h, string target, string dropped, string edge, string prefAspect)
    {
        // The text is returned unparsed, and an empty result becomes null.
        var s = Take(CreatePtr(h, target, dropped, edge, prefAspect));
        return s.Length > 0 ? s : null;
    }

    public static bool CanInsert(IntPtr h, string id, string card, string pane, string edge, string prefAspect)
        => CanInsertRaw(h, id, card, pane, edge, prefAspect) != 0;

    public static bool Insert(IntPtr h, string id, string card, string pane, string edge, string prefAspect)
        => InsertRaw(h, id, card, pane, edge, prefAspect) != 0;

    public static bool CanAdd(IntPtr h, string id, string card, string prefAspect)
        => CanAddRaw(h, id, card, prefAspect) != 0;

    public static bool Add(IntPtr h, string id, string card, string prefAspect)
        => AddRaw(h, id, card, prefAspect) != 0;

    /// <summary>
    /// A new empty list is returned when the text is empty, malformed or the JSON null.
    /// </summary>
    public static List<string> Partners(IntPtr h, string card, string prefAspect)
    {
        // Take frees the native text before any parsing.
        var p = Take(PartnersJson(h, card, prefAspect));
        if (p.Length == 0) return new List<string>();
        try { return JsonSerializer.Deserialize<List<string>>(p, Opts) ?? new List<string>(); }
        catch (JsonException) { return new List<string>(); }
    }

    /// <summary>
    /// Same handling as Partners, with an optional id and the extra pane and edge arguments.
    /// </summary>
    public static List<string> SplitCandidates(IntPtr h, string id, string pane, string edge, string prefAspect)
    {
        var p = Take(SplitCandidatesJson(h, id, pane, edge, prefAspect));
        if (p.Length == 0) return new List<string>();
        try { return JsonSerializer.Deserialize<List<string>>(p, Opts) ?? new List<string>(); }
        catch (JsonException) { return new List<string>(); }
    }

    public static bool CanMovePane(IntPtr h, string id, string pane, string beside, string edge, string prefAspect)
        => CanMovePaneRaw(h, id, pane, beside, edge, prefAspect) != 0;

    public static bool MovePane(IntPtr h, string id, string pane, string beside, string edge, string prefAspect)
        => MovePaneRaw(h, id, pane, beside, edge, prefAspect) != 0;

    /// <summary>
    /// A null target is sent as "" and after as 1 or 0. TakeOut encodes its inputs the same way, so
    /// the two calls see identical arguments for identical inputs.
    /// </summary>
    public static bool CanTakeOut(IntPtr h, string id, string pane, string? target, bool after)
        => CanTakeOutRaw(h, id, pane, target ?? "", after ? 1 : 0) != 0;

    public static string? TakeOut(IntPtr h, string id, string pane, string? target, bool after)
    {
        // Same encoding as CanTakeOut. The resulting text is null when empty.
        var s = Take(TakeOutPtr(h, id, pane, target ?? "", after ? 1 : 0));
        return s.Length > 0 ? s : null;
    }

    public static string? DissolvedInto(IntPtr h, string id)
    {
        // Empty text becomes null.
        var s = Take(DissolvedIntoPtr(h, id));
        return s.Length > 0 ? s : null;
    }

    public static bool PanelLetters(IntPtr h, string id) => PanelLettersRaw(h, id) != 0;

    /// <summary>
    /// true is sent as 1 and false as 0.
    /// </summary>
    public static void SetPanelLetters(IntPtr h, string id, bool on) => SetPanelLettersRaw(h, id, on ? 1 : 0);

    public static string? SelectedPane(IntPtr h, string id)
    {
        var s = Take(SelectedPanePtr(h, id));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// A null pane is sent as the empty string.
    /// </summary>
    public static void SetSelectedPane(IntPtr h, string id, string? pane)
        => SetSelectedPaneRaw(h, id, pane ?? "");

    public static bool InspectorOnMontage(IntPtr h, string id) => InspectorOnMontageRaw(h, id) != 0;

    /// <summary>
    /// Uses the same 1/0 encoding as SetPanelLetters.
    /// </summary>
    public static void SetInspectorOnMontage(IntPtr h, string id, bool on)
        => SetInspectorOnMontageRaw(h, id, on ? 1 : 0);

    public static string? InspectorPane(IntPtr h, string id)
    {
        // Empty text becomes null, the same as SelectedPane.
        var s = Take(InspectorPanePtr(h, id));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// Unlike the other text getters, this returns "" rather than null when there is no title,
    /// since it does not test Length.
    /// </summary>
    public static string Title(IntPtr h, string id) => Take(TitlePtr(h, id));

    /// <summary>
    /// Empty text and the literal "null" both give null. Any other text is parsed straight into
    /// MontageCardRow, and a JsonException from malformed text reaches the caller.
    /// </summary>
    public static MontageCardRow? Card(IntPtr h, string card)
    {
        var p = Take(CardJson(h, card));
        return p.Length == 0 || p == "null" ? null : JsonSerializer.Deserialize<MontageCardRow>(p, Opts);
    }

    /// <summary>
    /// Fetches and parses the whole card JSON on each call, and gives "" when Card returns null.
    /// </summary>
    public static string CardMode(IntPtr h, string card) => Card(h, card)?.Mode ?? "";

    /// <summary>
    /// Returns the native pointer unchanged. See CardHomeTableRaw.
    /// </summary>
    public static IntPtr CardHomeTable(IntPtr h, string card) => CardHomeTableRaw(h, card);

    public static bool IsTablePane(IntPtr h, string card) => IsTablePaneRaw(h, card) != 0;

    /// Registers the host's text-measuring callback — see `TableMeasureDelegate`
    /// for why it is kept alive — together with the line advance and p-value
    /// bar height per point of size.
    public static void RegisterTableMeasurer(
        TableMeasureDelegate measure,
        double lineHeightPerPoint,
        double pValueBarPerPoint)
    {
        // The delegate is stored before the native call, so it is already referenced when the
        // native side receives its pointer.
        _tableMeasure = measure;
        RegisterTableRaw(measure, lineHeightPerPoint, pValueBarPerPoint);
    }
    /// <summary>
    /// A later registration replaces this reference, so only the most recently registered delegate
    /// stays reachable from here.
    /// </summary>
    private static TableMeasureDelegate? _tableMeasure;

    /// <summary>
    /// Nonzero means the native side accepted the key.
    /// </summary>
    public static bool SetTable(IntPtr h, string card, string key, string prefAspect)
        => SetTableRaw(h, card, key, prefAspect) != 0;

    public static MontageTablePaneInfo? TablePane(IntPtr h, string card, string prefAspect)
    {
        // The text is freed by Take before the checks below.
        var p = Take(TablePaneJson(h, card, prefAspect));
        // The literal "null" is treated like empty text.
        if (p.Length == 0 || p == "null") return null;
        // There is no try/catch here, so malformed JSON throws to the caller.
        var d = JsonSerializer.Deserialize<TablePaneDto>(p, Opts);
        // Copies the DTO fields in constructor order. AlignX and AlignY are 0.0 when their keys
        // were missing.
        return d is not null
            ? new MontageTablePaneInfo(
                d.Title,
                d.Caption,
                d.Choices,
                d.Selected,
                d.Width,
                d.Height,
                d.RowCount,
                d.Overflows,
                d.FontSize,
                d.TitleFontSize,
                d.Inset,
                d.Spacing,
                d.AlignX,
                d.AlignY)
            : null;
    }

    public static ReportTable? Table(IntPtr h, string card)
    {
        // Empty text or "null" gives null. Other text is parsed into ReportTable without catching
        // JsonException.
        var p = Take(TableJson(h, card));
        return p.Length == 0 || p == "null" ? null : JsonSerializer.Deserialize<ReportTable>(p, Opts);
    }

    public static bool SetTableAlignment(IntPtr h, string card, string horizontal, string vertical)
        => SetTableAlignmentRaw(h, card, horizontal, vertical) != 0;

    /// <summary>
    /// The native double is returned unchanged, with no clamping or NaN check here.
    /// </summary>
    public static double TableScale(IntPtr h, string card, string prefAspect)
        => TableScaleRaw(h, card, prefAspect);

    /// <summary>
    /// Same pass-through as TableScale, but keyed by id with explicit width and height.
    /// </summary>
    public static double TableScaleIn(IntPtr h, string id, double width, double height)
        => TableScaleInRaw(h, id, width, height);

    public static string? TableOverflow(IntPtr h, string id, string prefAspect)
    {
        // Empty text becomes null.
        var s = Take(TableOverflowPtr(h, id, prefAspect));
        return s.Length > 0 ? s : null;
    }

    public static string? TableOverflowIn(IntPtr h, string id, double width, double height)
    {
        // The same as TableOverflow, with explicit width and height in place of prefAspect.
        var s = Take(TableOverflowInPtr(h, id, width, height));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// A null text is sent as the empty string.
    /// </summary>
    public static void SetTitle(IntPtr h, string id, string text) => SetTitleRaw(h, id, text ?? "");

    //
    // Tabs
    //

    public static MontageTabsInfo Tabs(IntPtr h, string id)
    {
        // Empty text gives MontageTabsInfo.Empty. Malformed JSON and a JSON null do the same
        // below.
        var p = Take(TabsJson(h, id));
        if (p.Length == 0) return MontageTabsInfo.Empty;
        try
        {
            var d = JsonSerializer.Deserialize<TabsDto>(p, Opts);
            if (d is null) return MontageTabsInfo.Empty;
            // Math.Max keeps the page count at least 1; for example, a PageCount of 0 or -2 in the
            // JSON becomes 1. Each TabDto maps field for field onto MontageTabInfo.
            return new MontageTabsInfo(
                d.Tabbed,
                d.Selected,
                Math.Max(1, d.PageCount),
                d.Tabs.Select(t => new MontageTabInfo(t.Id, t.Title, t.Name, t.Cards)).ToList());
        }
        catch (JsonException) { return MontageTabsInfo.Empty; }
    }

    /// <summary>
    /// Clamps the raw count, so -1 or 0 returns 1 and 3 stays 3.
    /// </summary>
    public static int PageCount(IntPtr h, string id) => Math.Max(1, PageCountRaw(h, id));

    /// <summary>
    /// A null card is sent as "", matching AddTab.
    /// </summary>
    public static bool CanAddTab(IntPtr h, string id, string card, string prefAspect)
        => CanAddTabRaw(h, id, card ?? "", prefAspect) != 0;

    public static string? AddTab(IntPtr h, string id, string card, string prefAspect, string title = "")
    {
        // title and prefAspect are swapped into the native order here, and null card or title
        // become "".
        var s = Take(AddTabPtr(h, id, card ?? "", title ?? "", prefAspect));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// tab is forwarded unchanged. Nonzero means success.
    /// </summary>
    public static bool SelectTab(IntPtr h, string id, string tab) => SelectTabRaw(h, id, tab) != 0;

    /// <summary>
    /// A null title is sent as "".
    /// </summary>
    public static bool RenameTab(IntPtr h, string id, string tab, string title)
        => RenameTabRaw(h, id, tab, title ?? "") != 0;

    /// <summary>
    /// index is checked only by the native side, and MoveTab takes the same arguments.
    /// </summary>
    public static bool CanMoveTab(IntPtr h, string id, string tab, int index)
        => CanMoveTabRaw(h, id, tab, index) != 0;

    public static bool MoveTab(IntPtr h, string id, string tab, int index)
        => MoveTabRaw(h, id, tab, index) != 0;

    /// <summary>
    /// Identical arguments to DeleteTab, so a caller can check first and then delete.
    /// </summary>
    public static bool CanDeleteTab(IntPtr h, string id, string tab) => CanDeleteTabRaw(h, id, tab) != 0;

    public static bool DeleteTab(IntPtr h, string id, string tab) => DeleteTabRaw(h, id, tab) != 0;

    /// <summary>
    /// Can/do pair: AddToTab takes the same four strings.
    /// </summary>
    public static bool CanAddToTab(IntPtr h, string id, string card, string tab, string prefAspect)
        => CanAddToTabRaw(h, id, card, tab, prefAspect) != 0;

    public static bool AddToTab(IntPtr h, string id, string card, string tab, string prefAspect)
        => AddToTabRaw(h, id, card, tab, prefAspect) != 0;

    /// <summary>
    /// Can/do pair with MovePaneToTab, which uses identical arguments.
    /// </summary>
    public static bool CanMovePaneToTab(IntPtr h, string id, string pane, string tab, string prefAspect)
        => CanMovePaneToTabRaw(h, id, pane, tab, prefAspect) != 0;

    public static bool MovePaneToTab(IntPtr h, string id, string pane, string tab, string prefAspect)
        => MovePaneToTabRaw(h, id, pane, tab, prefAspect) != 0;

    /// <summary>
    /// Paired with MovePaneToNewTab, which returns text instead of a flag.
    /// </summary>
    public static bool CanMovePaneToNewTab(IntPtr h, string id, string pane, string prefAspect)
        => CanMovePaneToNewTabRaw(h, id, pane, prefAspect) != 0;

    public static string? MovePaneToNewTab(IntPtr h, string id, string pane, string prefAspect)
    {
        // Empty text becomes null.
        var s = Take(MovePaneToNewTabPtr(h, id, pane, prefAspect));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// An empty, null or malformed result gives a new empty list.
    /// </summary>
    public static List<MontageTabTarget> PaneTabTargets(IntPtr h, string id, string pane, string prefAspect)
    {
        var p = Take(PaneTabTargetsJson(h, id, pane, prefAspect));
        if (p.Length == 0) return new List<MontageTabTarget>();
        try
        {
            // Each TabTargetDto becomes a MontageTabTarget with Tab, Name and Enabled in that
            // order.
            return (JsonSerializer.Deserialize<List<TabTargetDto>>(p, Opts) ?? new List<TabTargetDto>())
                .Select(t => new MontageTabTarget(t.Tab, t.Name, t.Enabled))
                .ToList();
        }
        catch (JsonException) { return new List<MontageTabTarget>(); }
    }

    public static string? RevealCard(IntPtr h, string id, string card)
    {
        // Empty text becomes null.
        var s = Take(RevealCardPtr(h, id, card));
        return s.Length > 0 ? s : null;
    }

    /// <summary>
    /// Handled exactly like Layout, with the page index forwarded. Empty text, "{}", a JSON null
    /// and malformed JSON all give MontageLayoutInfo.Empty.
    /// </summary>
    public static MontageLayoutInfo PageLayout(IntPtr h, string id, int page, double x, double y, double w, double hh)
    {
        var p = Take(PageLayoutJson(h, id, page, x, y, w, hh));
        if (p.Length == 0 || p == "{}") return MontageLayoutInfo.Empty;
        try
        {
            var d = JsonSerializer.Deserialize<LayoutDto>(p, Opts);
            return d is null ? MontageLayoutInfo.Empty : Info(d);
        }
        catch (JsonException) { return MontageLayoutInfo.Empty; }
    }

    /// <summary>
    /// The native double is returned without adjustment.
    /// </summary>
    public static double PageTableScaleIn(IntPtr h, string id, int page, double width, double height)
        => PageTableScaleInRaw(h, id, page, width, height);

    public static string? PageTableOverflow(IntPtr h, string id, int page, string prefAspect)
    {
        // Empty text becomes null.
        var s = Take(PageTableOverflowPtr(h, id, page, prefAspect));
        return s.Length > 0 ? s : null;
    }

    public static string? PageTableOverflowIn(IntPtr h, string id, int page, double width, double height)
    {
        // The same as PageTableOverflow, with explicit width and height in place of prefAspect.
        var s = Take(PageTableOverflowInPtr(h, id, page, width, height));
        return s.Length > 0 ? s : null;
    }
}
