using System.Collections.Generic;
using StratumWin.Panels;

namespace StratumWin.Native;

public sealed class CardFilterPanelState
{
    /// <summary>
    /// Properties use lowercase names that match the bridge's JSON keys directly. If the reply
    /// omits state, the default "unavailable" makes the panel read as unavailable.
    /// </summary>
    public bool IsAvailable => state != "unavailable";

    public string state { get; set; } = "unavailable";
    public string title { get; set; } = "";
    public string text { get; set; } = "";
    public string onTop { get; set; } = "";
    public string parent { get; set; } = "";
    public string show { get; set; } = "";
    public string allCardsNote { get; set; } = "";
    public string ownFilterNote { get; set; } = "";
    public string copyRefusal { get; set; } = "";
    /// <summary>
    /// Defaults to an empty list, so a reply without filters still iterates safely.
    /// </summary>
    public List<OrganizePanel.OrgFilter> filters { get; set; } = new();
    /// <summary>
    /// Defaults to true, so the panel stays enabled unless the reply turns it off.
    /// </summary>
    public bool enabled { get; set; } = true;
    public bool selectsThisCard { get; set; }
    /// <summary>
    /// These are the defaults when the reply omits the keys: match all filters, and keep the
    /// matching cards.
    /// </summary>
    public string compound { get; set; } = "all";
    public string action { get; set; } = "keep";
}

/// <summary>One item of the card filters menu, named by the bridge.</summary>
public sealed class CardFilterCommandRow
{
    /// <summary>
    /// The bridge names this id, and the same id identifies the command when it is chosen.
    /// </summary>
    public string id { get; set; } = "";
    public string title { get; set; } = "";
    public bool enabled { get; set; }
}

/// <summary>What a planning card's table tab draws, laid out by the bridge
/// once for every surface: line is readiness' own words (or the refusal),
/// text the scroll pane's text, with the optional mark and the empty
/// message.</summary>
public sealed class CardRows
{
    public string line { get; set; } = "";
    public string mark { get; set; } = "";
    public string text { get; set; } = "";
    public string emptyMessage { get; set; } = "";
    /// <summary>
    /// Defaults to true, so the tab is drawn unless the reply says otherwise.
    /// </summary>
    public bool shows { get; set; } = true;
}

public sealed class ReportPaneState
{
    public sealed class Choice
    {
        public string id { get; set; } = "";
        public string name { get; set; } = "";
    }

    /// <summary>One report column's arrangeable fact: its title in this
    /// build's wording, and whether it is hidden.</summary>
    public sealed class Column
    {
        /// <summary>
        /// Key identifies the column to the bridge; title and label are display text.
        /// </summary>
        public string key { get; set; } = "";
        public string title { get; set; } = "";
        public string label { get; set; } = "";
        /// <summary>Whether the work lets a user hide the column.</summary>
        public bool canHide { get; set; }
        public bool hidden { get; set; }
    }

    public sealed class Switch
    {
        public string key { get; set; } = "";
        public bool on { get; set; }
        public bool enabled { get; set; }
        public string note { get; set; } = "";
    }

    public sealed class Generated
    {
        public string original { get; set; } = "";
        public string reworded { get; set; } = "";
        public bool hidden { get; set; }
        public bool canHide { get; set; }
    }

    /// <summary>A report table, where the engine had one to give.</summary>
    public sealed class Group
    {
        public string section { get; set; } = "";
        public string title { get; set; } = "";
        public string note { get; set; } = "";
        /// <summary>Only when this table holds generated rows: the word list's own
        /// label for hiding one of them.</summary>
        public string hiddenNote { get; set; } = "";
        public List<Column> columns { get; set; } = new();
        public bool offersNote { get; set; }
        public List<Generated> generated { get; set; } = new();
        public bool hidesGenerated { get; set; }
        public bool canHideGenerated { get; set; }
        /// <summary>Whether the work lets the user reorder the table's nonhidden
        /// columns at all.</summary>
        public bool canMove { get; set; }
        /// <summary>Whether, with every column already hidden, the work keeps the
        /// offering at all.</summary>
        public bool offersHideAll { get; set; }
        /// <summary>
        /// Null means this table offers no switch.
        /// </summary>
        public Switch? tableSwitch { get; set; }
    }

    /// <summary>A user-shown table outside the assembled groups.</summary>
    public sealed class OffTable
    {
        public string key { get; set; } = "";
        public string title { get; set; } = "";
    }

    public string heading { get; set; } = "";
    public string automaticHeading { get; set; } = "";
    public bool showsHeading { get; set; } = true;
    public string note { get; set; } = "";
    public string filterLine { get; set; } = "";
    public bool showsFilter { get; set; } = true;
    /// <summary>
    /// Groups and offTables default to empty lists when their keys are absent.
    /// </summary>
    public List<Group> groups { get; set; } = new();
    public List<OffTable> offTables { get; set; } = new();
    public bool columnsChanged { get; set; }
    /// <summary>
    /// Words is created by default, so its strings read as empty when the reply has no words
    /// object.
    /// </summary>
    public Words words { get; set; } = new();
    /// <summary>Whether the table's own row order was changed.</summary>
    public bool tableOrderChanged { get; set; }

    public string style { get; set; } = "";
    /// <summary>
    /// Style and styleInForce are kept separately, so the chosen style and the one in effect can
    /// differ.
    /// </summary>
    public string styleInForce { get; set; } = "";
    /// <summary>The work's own styles, in its own words, in its own order.</summary>
    public List<Choice> styleChoices { get; set; } = new();
    public double textSize { get; set; }
    /// <summary>
    /// When the reply omits the bounds, the text-size range defaults to 8 through 20.
    /// </summary>
    public double textSizeMin { get; set; } = 8;
    public double textSizeMax { get; set; } = 20;

    public sealed class Words
    {
        public string title { get; set; } = "";
        public string heading { get; set; } = "";
        public string showHeading { get; set; } = "";
        public string note { get; set; } = "";
        public string notePrompt { get; set; } = "";
        public string showFilter { get; set; } = "";
        /// <summary>The per-table note prompt.</summary>
        public string tableNotePrompt { get; set; } = "";
        public string columns { get; set; } = "";
        public string reset { get; set; } = "";
        public string resetAll { get; set; } = "";
        public string style { get; set; } = "";
        public string exportStyle { get; set; } = "";
        public string exportStyleNote { get; set; } = "";
        public string textSize { get; set; } = "";
        public string change { get; set; } = "";
        public string reportNote { get; set; } = "";
        public string tables { get; set; } = "";
        public string showGenerated { get; set; } = "";
        public string resetTableOrder { get; set; } = "";
    }
}
