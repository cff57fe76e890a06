/*
 * Holds a label-edit prompt decoded from engine JSON: what to relabel (target, rows, columns, new
 * column name) together with the dialog's ready-made strings.
 */
using System.Collections.Generic;

namespace StratumWin.Native {
    /// A label-edit prompt as the engine computed it.
    public sealed class LabelEditPrompt {
        public string? Target { get; set; }
        public string NewColumnName { get; set; } = "";
        /// <summary>
        /// LabelEditPromptJson rejects any prompt whose row list is empty.
        /// </summary>
        public List<int> Rows { get; set; } = new List<int>();
        public List<string> Columns { get; set; } = new List<string>();
        public string Text { get; set; } = "";
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public string FieldLabel { get; set; } = "";
        public string ColumnLabel { get; set; } = "";
        public string NewColumnItem { get; set; } = "";
        public string NewColumnNote { get; set; } = "";
        public string Save { get; set; } = "";
        public string Cancel { get; set; } = "";
    }
}
