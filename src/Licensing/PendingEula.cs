namespace StratumWin.Licensing
{
    // One pending EULA update: the document to accept and the license key it is bound to.
    public sealed class PendingEula
    {
        /// <summary>
        /// The document the user must accept before the key bound below is used again.
        /// </summary>
        public EulaDocument Document { get; }

        public string LicenseKey { get; }

        public PendingEula(EulaDocument document, string licenseKey)
        {
            Document = document;
            LicenseKey = licenseKey;
        }
    }
}
