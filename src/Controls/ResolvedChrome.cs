using System.Text.Json.Serialization;
using StratumWin.Model;

namespace StratumWin.Controls;

/// <summary>
/// Page chrome for a clean report print — title plus header/footer text. Empty = omit.
///
/// <para>JSON keys are exactly these names; absent key == empty string.</para>
/// </summary>
public sealed class ResolvedChrome
{
    /// <summary>
    /// Lower-case names match the JSON keys exactly. A missing key leaves the default empty string.
    /// </summary>
    public string  title        { get; set; } = "";
    public string  headerLeft   { get; set; } = "";
    public string  headerCenter { get; set; } = "";
    public string  headerRight  { get; set; } = "";
    public string  footerLeft   { get; set; } = "";
    public string  footerCenter { get; set; } = "";
    public string  footerRight  { get; set; } = "";

    /// <summary>
    /// A zone counts as present if any one of its three texts is non-empty; any content counts,
    /// even whitespace.
    /// </summary>
    public bool HasHeader => (headerLeft.Length + headerCenter.Length + headerRight.Length) > 0;
    public bool HasFooter => (footerLeft.Length + footerCenter.Length + footerRight.Length) > 0;
    public bool HasTitle  => title.Length > 0;

    /// <summary>
    /// Runtime-only flag: the page body is a montage. It is deliberately not serialized.
    /// </summary>
    [JsonIgnore]
    public bool BodyIsMontage { get; set; }
}
