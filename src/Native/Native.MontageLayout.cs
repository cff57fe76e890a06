using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace StratumWin.Native
{
    /// One entry in the montage layout menu: a built-in shape or a stored template.
    /// <see cref="TemplateId"/> is empty for a built-in. <see cref="Sketch"/> holds the shape's slot
    /// rectangles (X, Y, W, H).
    public sealed record MontageLayoutChoice(
        string Key,          // the picker item Key.
        string TemplateId,   // empty for a built-in; the stored template's id for an app template.
        string Name,
        string Shape,
        int SlotCount,
        IReadOnlyList<(double X, double Y, double W, double H)> Sketch)
    {
        /// <summary>
        /// Only the template id decides this. A stored template whose id came back empty would be
        /// shown as a built-in.
        /// </summary>
        public bool IsTemplate => TemplateId.Length > 0;
    }

    /// Montage layout operations exported from <c>StratumBridge</c>. P/Invoke only, no UI policy.
    public static class MontageLayoutApi
    {
        /// <summary>
        /// Every import below resolves against this library name. A missing or renamed bridge fails
        /// at first call, not at load.
        /// </summary>
        private const string Dll = "StratumBridge";
        /// <summary>
        /// This must match the exports' calling convention, or the stack is corrupted on return.
        /// </summary>
        private const CallingConvention Cc = CallingConvention.Cdecl;
        /// <summary>
        /// Bridge JSON keys may differ in case from the DTO property names.
        /// </summary>
        private static readonly JsonSerializerOptions Opts = new() { PropertyNameCaseInsensitive = true };

        // ===== string ownership =====

        [DllImport(Dll, CallingConvention = Cc)] private static extern void stratum_string_free(IntPtr ptr);

        // ===== built-ins =====

        [DllImport(Dll, CallingConvention = Cc)] private static extern IntPtr stratum_montage_builtin_layouts_json([MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        /// <summary>
        /// The returned pointer belongs to the bridge and must go through Take to be freed.
        /// </summary>
        [DllImport(Dll, CallingConvention = Cc)] private static extern IntPtr stratum_montage_template_file_name();

        // ===== template file =====

        [DllImport(Dll, CallingConvention = Cc)] private static extern IntPtr stratum_montage_templates_json([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        /// <summary>
        /// The bridge returns nonzero on success. AddTemplate maps that to true.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_montage_template_add", CallingConvention = Cc)] private static extern int TemplateAddRaw([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape);
        [DllImport(Dll, CallingConvention = Cc)] private static extern int stratum_montage_template_delete([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string id);

        // ===== dock operations: the dock handle passed first =====

        [DllImport(Dll, EntryPoint = "stratum_montage_add_from_layout", CallingConvention = Cc)] private static extern IntPtr AddFromLayoutPtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        /// <summary>
        /// id is the montage the tab is added to. An empty result pointer means no tab was created.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_montage_add_tab_from_layout", CallingConvention = Cc)] private static extern IntPtr AddTabFromLayoutPtr(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_can_fill_slot", CallingConvention = Cc)] private static extern int CanFillSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string card, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_fill_slot", CallingConvention = Cc)] private static extern int FillSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string card, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, CallingConvention = Cc)] private static extern IntPtr stratum_montage_slot_candidates_json(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_can_move_pane_into_slot", CallingConvention = Cc)] private static extern int CanMovePaneIntoSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string pane, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_move_pane_into_slot", CallingConvention = Cc)] private static extern int MovePaneIntoSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string pane, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_can_remove_slot", CallingConvention = Cc)] private static extern int CanRemoveSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot);
        [DllImport(Dll, EntryPoint = "stratum_montage_remove_slot", CallingConvention = Cc)] private static extern int RemoveSlotRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string slot);
        /// <summary>
        /// When every is 1 the page argument is ignored. EmptySlotCount then passes -1 as page, so
        /// a null page means every empty slot at any page.
        /// </summary>
        [DllImport(Dll, EntryPoint = "stratum_montage_empty_slot_count", CallingConvention = Cc)] private static extern int EmptySlotCountRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, int every, int page);
        [DllImport(Dll, EntryPoint = "stratum_montage_layout_returns", CallingConvention = Cc)] private static extern int LayoutReturnsRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape);
        [DllImport(Dll, EntryPoint = "stratum_montage_can_apply_layout", CallingConvention = Cc)] private static extern int CanApplyLayoutRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_apply_layout", CallingConvention = Cc)] private static extern int ApplyLayoutRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab, [MarshalAs(UnmanagedType.LPUTF8Str)] string shape, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, CallingConvention = Cc)] private static extern IntPtr stratum_montage_layout_shape_json(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab);
        [DllImport(Dll, EntryPoint = "stratum_montage_can_even_out", CallingConvention = Cc)] private static extern int CanEvenOutRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);
        [DllImport(Dll, EntryPoint = "stratum_montage_even_out", CallingConvention = Cc)] private static extern int EvenOutRaw(IntPtr h, [MarshalAs(UnmanagedType.LPUTF8Str)] string id, [MarshalAs(UnmanagedType.LPUTF8Str)] string tab, [MarshalAs(UnmanagedType.LPUTF8Str)] string prefAspect);

        /// Take a bridge-allocated string across the FFI boundary and free it exactly once.
        /// The marshaller never takes this pointer.
        private static string Take(IntPtr p)
        {
            // A zero pointer means the bridge returned nothing, so there is nothing to free and
            // callers get an empty string. Empty then reads as "refused" or "no data" further up.
            if (p == IntPtr.Zero) return "";
            // The text is copied into a managed string before the pointer is freed. The finally
            // frees it even if decoding throws, so each pointer is freed exactly once.
            try { return Marshal.PtrToStringUTF8(p) ?? ""; }
            finally { stratum_string_free(p); }
        }

        /// <c>null</c> for an empty string.
        private static string? NonEmpty(string s) => s.Length > 0 ? s : null;

        /// Parses the layout-menu JSON. Entries without a shape are dropped, sketch rows that are not four
        /// numbers are skipped, and malformed JSON yields an empty list.
        private static List<MontageLayoutChoice> Choices(string json)
        {
            // An empty string comes from a zero pointer. It is short-circuited because
            // deserializing an empty string would throw.
            if (json.Length == 0) return new List<MontageLayoutChoice>();
            List<ChoiceDto>? list;
            try { list = JsonSerializer.Deserialize<List<ChoiceDto>>(json, Opts); }
            catch (JsonException) { return new List<MontageLayoutChoice>(); }
            // Deserialize yields null for the JSON literal "null", which is treated like an empty
            // array.
            return (list ?? new List<ChoiceDto>())
                .Where(d => d.Shape.Length > 0)
                .Select(d => new MontageLayoutChoice(
                    d.Key, d.Id, d.Name, d.Shape, d.SlotCount,
                    d.Sketch.Where(r => r.Length == 4)
                            .Select(r => (r[0], r[1], r[2], r[3]))
                            .ToList()))
                .ToList();
        }

        /// Matched case-insensitively against the JSON keys.
        private sealed class ChoiceDto
        {
            /// <summary>
            /// Keys missing from the JSON keep these defaults. A missing shape becomes "" and
            /// Choices then drops that entry.
            /// </summary>
            public string Key { get; set; } = "";
            public string Id { get; set; } = "";
            public string Name { get; set; } = "";
            public string Shape { get; set; } = "";
            /// <summary>
            /// A missing slot count stays 0. It is not checked against the sketch row count.
            /// </summary>
            public int SlotCount { get; set; }
            /// <summary>
            /// Each row is expected to be [X, Y, W, H], for example [0, 0, 0.5, 1] for a left half.
            /// Rows of any other length are skipped, not padded.
            /// </summary>
            public List<double[]> Sketch { get; set; } = new();
        }

        /// The built-in layouts offered for <paramref name="prefAspect"/>.
        public static List<MontageLayoutChoice> BuiltIns(string prefAspect) =>
            Choices(Take(stratum_montage_builtin_layouts_json(prefAspect)));

        /// The template store's file name; <see cref="MontageTemplateStore"/> joins it onto its own directory.
        public static string TemplateFileName() => Take(stratum_montage_template_file_name());

        /// The templates stored at <paramref name="path"/>; an empty list when nothing can be read.
        public static List<MontageLayoutChoice> Templates(string path, string prefAspect) =>
            Choices(Take(stratum_montage_templates_json(path, prefAspect)));

        /// Save a template named <paramref name="name"/> for <paramref name="shape"/>. <c>false</c> when the
        /// bridge refuses.
        public static bool AddTemplate(string path, string name, string shape) =>
            TemplateAddRaw(path, name ?? "", shape) != 0;

        /// <summary>
        /// Removes the stored template with this id. Returns true only when the bridge reports
        /// nonzero.
        /// </summary>
        public static bool DeleteTemplate(string path, string id) =>
            stratum_montage_template_delete(path, id) != 0;

        /// Add a montage built on <paramref name="shape"/>. <c>null</c> when the bridge refuses.
        public static string? AddMontage(IntPtr h, string shape, string prefAspect) =>
            NonEmpty(Take(AddFromLayoutPtr(h, shape, prefAspect)));

        /// Add a tab to <paramref name="montage"/> built on <paramref name="shape"/>. <c>null</c> when the
        /// bridge refuses.
        public static string? AddTab(IntPtr h, string montage, string shape, string prefAspect) =>
            NonEmpty(Take(AddTabFromLayoutPtr(h, montage, shape, prefAspect)));

        /// Whether <see cref="FillSlot"/> would succeed.
        public static bool CanFillSlot(IntPtr h, string montage, string card, string slot, string prefAspect) =>
            CanFillSlotRaw(h, montage, card, slot, prefAspect) != 0;

        /// <summary>
        /// Places card into slot on montage. Returns true only when the bridge reports nonzero. Use
        /// CanFillSlot first to find out without changing anything.
        /// </summary>
        public static bool FillSlot(IntPtr h, string montage, string card, string slot, string prefAspect) =>
            FillSlotRaw(h, montage, card, slot, prefAspect) != 0;

        /// <summary>
        /// Returns the candidate names the bridge lists for the slot, as a JSON string array. A
        /// zero pointer, an empty string, "null" or malformed JSON all give an empty list, so
        /// callers cannot tell refusal from no candidates.
        /// </summary>
        public static List<string> SlotCandidates(IntPtr h, string montage, string slot, string prefAspect)
        {
            var json = Take(stratum_montage_slot_candidates_json(h, montage, slot, prefAspect));
            if (json.Length == 0) return new List<string>();
            // Only JsonException is caught. Any other exception reaches the caller.
            try { return JsonSerializer.Deserialize<List<string>>(json, Opts) ?? new List<string>(); }
            catch (JsonException) { return new List<string>(); }
        }

        /// <summary>
        /// Asks the bridge, without changing anything, whether MovePaneIntoSlot would succeed.
        /// </summary>
        public static bool CanMovePaneIntoSlot(IntPtr h, string montage, string pane, string slot, string prefAspect) =>
            CanMovePaneIntoSlotRaw(h, montage, pane, slot, prefAspect) != 0;

        /// <summary>
        /// Moves an existing pane into slot. Returns true only when the bridge reports nonzero.
        /// </summary>
        public static bool MovePaneIntoSlot(IntPtr h, string montage, string pane, string slot, string prefAspect) =>
            MovePaneIntoSlotRaw(h, montage, pane, slot, prefAspect) != 0;

        /// <summary>
        /// Asks the bridge, without changing anything, whether RemoveSlot would succeed.
        /// </summary>
        public static bool CanRemoveSlot(IntPtr h, string montage, string slot) =>
            CanRemoveSlotRaw(h, montage, slot) != 0;

        /// <summary>
        /// Removes slot from montage. Returns true only when the bridge reports nonzero.
        /// </summary>
        public static bool RemoveSlot(IntPtr h, string montage, string slot) =>
            RemoveSlotRaw(h, montage, slot) != 0;

        /// Empty slots on <paramref name="montage"/> at <paramref name="page"/>. <c>null</c> → every empty
        /// slot at any page.
        public static int EmptySlotCount(IntPtr h, string montage, int? page) =>
            EmptySlotCountRaw(h, montage, page is null ? 1 : 0, page ?? -1);

        /// How the montage comes back if <paramref name="shape"/> is applied to <paramref name="tab"/>.
        public static int LayoutReturns(IntPtr h, string montage, string tab, string shape) =>
            LayoutReturnsRaw(h, montage, tab ?? "", shape);

        /// Whether <see cref="ApplyLayout"/> would succeed.
        public static bool CanApplyLayout(IntPtr h, string montage, string tab, string shape, string prefAspect) =>
            CanApplyLayoutRaw(h, montage, tab ?? "", shape, prefAspect) != 0;

        /// <c>false</c> when the bridge refuses.
        public static bool ApplyLayout(IntPtr h, string montage, string tab, string shape, string prefAspect) =>
            ApplyLayoutRaw(h, montage, tab ?? "", shape, prefAspect) != 0;

        /// The tab's applied shape; <c>null</c> when there is none.
        public static string? LayoutShape(IntPtr h, string montage, string tab) =>
            NonEmpty(Take(stratum_montage_layout_shape_json(h, montage, tab ?? "")));

        /// Whether <see cref="EvenOut"/> would succeed.
        public static bool CanEvenOut(IntPtr h, string montage, string tab, string prefAspect) =>
            CanEvenOutRaw(h, montage, tab ?? "", prefAspect) != 0;

        /// <summary>
        /// Evens out pane weights on the tab. A null tab is passed as "". Returns true only when
        /// the bridge reports nonzero.
        /// </summary>
        public static bool EvenOut(IntPtr h, string montage, string tab, string prefAspect) =>
            EvenOutRaw(h, montage, tab ?? "", prefAspect) != 0;
    }

    /// The app's montage template store: a file in the app data directory, named by
    /// <see cref="MontageLayoutApi.TemplateFileName"/> and read and written through the bridge.
    public static class MontageTemplateStore
    {
        /// Test seam: <c>null</c> (the default) → the real directory.
        public static string? DirectoryOverride { get; set; }

        /// <summary>
        /// An override replaces the whole directory, not just its root. The directory is not
        /// created here.
        /// </summary>
        private static string Dir => DirectoryOverride ?? System.IO.Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Stratum");

        /// <summary>
        /// This is recomputed on every access, so each use calls into the bridge for the file name
        /// and picks up DirectoryOverride changes at once.
        /// </summary>
        public static string Path => System.IO.Path.Combine(Dir, MontageLayoutApi.TemplateFileName());

        /// <summary>
        /// Reads through the bridge on each call. Nothing is cached, so a fresh list follows every
        /// Add or Delete.
        /// </summary>
        public static List<MontageLayoutChoice> Templates(string prefAspect) =>
            MontageLayoutApi.Templates(Path, prefAspect);

        /// <summary>
        /// The template is written to the file at Path. Returns false when the bridge refuses.
        /// </summary>
        public static bool Add(string name, string shape) => MontageLayoutApi.AddTemplate(Path, name, shape);

        /// <summary>
        /// Deletes by template id from the file at Path. Returns false when the bridge refuses.
        /// </summary>
        public static bool Delete(string id) => MontageLayoutApi.DeleteTemplate(Path, id);
    }
}
