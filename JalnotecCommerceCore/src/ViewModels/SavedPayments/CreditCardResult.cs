/*
 * Two plain data holders for a saved-card step: CreditCardParameter carries the inputs, and
 * CreditCardResult reports the outcome with three flags plus the chosen address and profile.
 */
namespace Jalnotec.Commerce.Core.ViewModels.SavedPayments
{
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;

    public class CreditCardResult
    {
        public bool IsCanceled { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsCCInfoValid { get; set; }

        public BillTo OneTimeBillingAddress { get; set; }

        public AccountPaymentProfile PaymentProfile { get; set; }
    }

    public class CreditCardParameter
    {
        /// <summary>
        /// A public field rather than a property, so it stays null until a caller assigns it.
        /// </summary>
        public BillTo BillingAdrress = null;

        public AccountPaymentProfile PaymentProfile { get; set; }

        public bool ShowSaveCartInformationOption { get; set; }

        public TokenExViewMode TokenExViewMode { get; set; }
    }
}
