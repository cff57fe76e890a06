using System.Threading;
using System.Threading.Tasks;

namespace StratumWin.Licensing
{
    public sealed partial class PurchaseOptionsDialog
    {
        /// <summary>
        /// Runs the checkout for one intent: the waiting screen while the browser page is open, then
        /// the licence ready (the dialog closes itself), paid but not active yet (the deferred screen,
        /// with key entry), or the intents again with the error. A newer click or closing the dialog
        /// cancels the one before.
        /// </summary>
        private async Task RunCheckoutAsync(CheckoutIntent intent)
        {
            _cts?.Cancel();
            var cts = new CancellationTokenSource();
            _cts = cts;
            ShowError("");
            ShowWaiting();
            var (outcome, message) = await _m.CheckoutAsync(intent, _email, cts.Token);
            if (cts.IsCancellationRequested) return;
            switch (outcome)
            {
                case LicenseManager.CheckoutOutcome.Licensed:
                    ShowDeferred(true);
                    await Task.Delay(1500);
                    if (IsLoaded) DialogResult = true;
                    break;
                case LicenseManager.CheckoutOutcome.PaidPending:
                    ShowDeferred(false);
                    ShowError(message ?? "");
                    _m.StateChanged += CloseWhenLicensed;
                    Closed += (_, _) => _m.StateChanged -= CloseWhenLicensed;
                    break;
                default:
                    Render();
                    ShowError(message ?? "");
                    break;
            }
        }

        /// <summary>After a deferred purchase: closes once the licence is in force.</summary>
        private void CloseWhenLicensed()
        {
            if (_m.Gate.Kind == LicenseGate.GateKind.Licensed && IsLoaded) DialogResult = true;
        }
    }
}
