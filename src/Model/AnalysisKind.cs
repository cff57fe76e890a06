using System;
using System.Threading;
using System.Threading.Tasks;
namespace StratumWin.Model;
/// <summary>
/// The kind of view a mode shows; None for modes with no content view. Data and Chart are other
/// names of Datasheet and Charts.
/// </summary>
public enum AnalysisKind { None, Datasheet, Report, Charts, Data = Datasheet, Chart = Charts }
/// <summary>
/// Bit flags, so one card can hold several kinds at once; Chart | Report is 3. Graphics, Numbers
/// and Typography are other names of Chart, Report and Grid.
/// </summary>
[Flags] public enum CardContent
{
    None = 0, Chart = 1 << 0, Report = 1 << 1, Grid = 1 << 2,
    Graphics = Chart, Numbers = Report, Typography = Grid
}
public static class ChartRole
{
    public const string Parameters = "parameters";
    public const string Partition = "partition";
    public const string Gallery = "gallery";
    public const string DataGroup = "dataGroup";
    public const string Subgroup = "subgroup";
    public const string Phase = "phase";
    public const string Categories = "categories";
}
internal static class ColumnTypeLabels
{
    /// <summary>
    /// The first item of each pair is the stored type name and the second the label shown, so
    /// Nominal appears as Categorical.
    /// </summary>
    internal static readonly (string name, string label)[] Choices =
    [
        ("Continuous", "Continuous"),
        ("Ordinal", "Ordered (Likert)"),
        ("Nominal", "Categorical"),
        ("Text", "Text"),
    ];

    /// <summary>The label of a storage type key, as the Navigator's Type column shows it; an unknown
    /// key shows as itself.</summary>
    internal static string Label(string typeKey) => typeKey switch
    {
        ColumnTypeKeys.String => Loc.T("String"),
        ColumnTypeKeys.Integer => Loc.T("Integer"),
        ColumnTypeKeys.Float => Loc.T("Double (64-bit)"),
        ColumnTypeKeys.Boolean => Loc.T("Boolean"),
        ColumnTypeKeys.Nominal => Loc.T("Nominal"),
        ColumnTypeKeys.Date => Loc.T("Date"),
        ColumnTypeKeys.Time => Loc.T("Time"),
        _ => typeKey,
    };
}
/// <summary>
/// Where an opened file goes. StratumBundle, Document and NotExternal name the native .stratum
/// route; LabelledCsv and Labelled the labelled importer; OrdinaryCsv delimited text.
/// </summary>
public enum ExternalFileRoute
{
    StratumDataset, LabelledBinary, Excel, DelimitedText,
    StratumBundle = StratumDataset, Document = StratumDataset, NotExternal = StratumDataset,
    LabelledCsv = LabelledBinary, Labelled = LabelledBinary, OrdinaryCsv = DelimitedText
}
public interface ICloudReadingLicense
{
    string CloudReadingState { get; }
    Task<Native.CloudReadingNative.Allowance> CloudReadingAllowanceAsync();
    Task<(Native.CloudReadingNative.Outcome outcome, Native.CloudReadingNative.Allowance allowance)> CloudReadingAsync(
        string requestJson, CancellationToken cancel = default);
    Native.AskEntitlementNative.Availability AskEntitlement { get; }
    Task<Native.AskAnswererNative.ServerReply> AskCloudAsync(string requestJson, string followupToken);
}
public interface ISettleScheduler
{
    void Restart(TimeSpan interval, Action fire);
    void Cancel();
}
public enum InteractionArea { Sidebar, Card, Datasheet, Navigator, Rail, Controls, Tour, Organize, Workflow, Ask, Toolbar, Menu, Dialog, Window, OptionsBar }
/// <summary>Keyboard and Wheel are other names of Key and Scroll.</summary>
public enum InteractionKind { Click, Scroll, Key, Keyboard = Key, Wheel = Scroll }
/// <summary>
/// Interaction pings of one kind are sent at most once per 60 seconds.
/// </summary>
public static class InteractionPing { public const int ThrottleSeconds = 60; }
/// <summary>
/// Content covers the three data views (value 7); Everything adds Chrome (value 15). General marks
/// fields that reach no card, so it is outside both. Graphics/Chart, Numbers, Typography and
/// Appearance/Interface are other names of Charts, Reports, Datasheet and Chrome.
/// </summary>
[Flags]
public enum PreferenceScope
{
    None       = 0,
    Charts     = 1 << 0,
    Reports    = 1 << 1,
    Datasheet  = 1 << 2,
    Chrome     = 1 << 3,
    Content    = Charts | Reports | Datasheet,
    Everything = Content | Chrome,
    General    = 1 << 4,
    Graphics   = Charts,
    Chart      = Charts,
    Numbers    = Reports,
    Typography = Datasheet,
    Appearance = Chrome,
    Interface  = Chrome
}
