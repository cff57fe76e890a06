using System;
using System.Threading;
using System.Threading.Tasks;
namespace StratumWin.Model;
public enum AnalysisKind { Data, Report, Chart }
/// <summary>
/// Bit flags, so one card can hold several kinds at once; Chart | Report is 3.
/// </summary>
[Flags] public enum CardContent { None = 0, Chart = 1 << 0, Report = 1 << 1, Grid = 1 << 2 }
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
}
public enum ExternalFileRoute { StratumDataset, LabelledBinary, Excel, DelimitedText }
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
public enum InteractionArea { Sidebar, Card, Datasheet, Navigator, Rail, Controls, Tour, Organize, Workflow, Ask, Toolbar, Menu, Dialog, Window }
public enum InteractionKind { Click, Scroll, Key }
/// <summary>
/// Interaction pings of one kind are sent at most once per 60 seconds.
/// </summary>
public static class InteractionPing { public const int ThrottleSeconds = 60; }
/// <summary>
/// Content covers the three data views (value 7); Everything adds Chrome (value 15).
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
    Everything = Content | Chrome
}
