namespace StratumWin.Licensing;
public sealed partial class LicenseManager { public enum UnlockReason{} public enum UnlockOrigin{} public record DataShape(int Rows, int Columns); }
