/*
 * Chooses the label key and the checkout intents offered for a billing choice.
 */
using System.Collections.Generic;

using System.Linq;

namespace StratumWin.Licensing
{
    public static class PurchaseBillingRules
    {
        public static string LabelKey(this PurchaseBilling billing) =>
            billing == PurchaseBilling.Annual ? ie.bmd.Eq() : ie.bmd.ER();

        /// <summary>
        /// Lifetime drops subscription intents. Other billings map each intent to its annual form
        /// and keep only non-null CheckoutIntent results, and Distinct merges intents that share
        /// one annual form.
        /// </summary>
        public static CheckoutIntent[] Intents(
            IEnumerable<CheckoutIntent> oneTime, PurchaseBilling billing) =>
            billing == PurchaseBilling.Lifetime
                ? oneTime.Where(b => !LicensingEnumMaps.IsSubscription(b)).ToArray()
                : oneTime.Select(b => LicensingEnumMaps.Annual(b))
                         .OfType<CheckoutIntent>().Distinct().ToArray();
    }
}
