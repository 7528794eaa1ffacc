/*
 * Carries data to and from the card entry screen: the cart and its bill-to go in, and
 * cancellation, card validity and any one-time billing address come back.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails
{
    using Cart = Jalnotec.Commerce.API.Models.Cart;

    public class CheckoutCreditCardResult
    {
        public bool IsCanceled { get; set; }
        public bool IsCCInfoValid { get; set; }
        public BillTo OneTimeBillingAddress { get; set; }
    }

    public class CheckoutCreditCardParameter
    {
        public BillTo BillingAdrress;
        public Cart Cart { get; set; }
    }
}
