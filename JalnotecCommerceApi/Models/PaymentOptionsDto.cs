namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The payment choices of a cart and the card entered for it.
    /// </summary>
    public class PaymentOptionsDto
    {
        public List<PaymentMethodDto> PaymentMethods { get; set; }

        public CreditCardDto CreditCard { get; set; }

        public bool CanStorePaymentProfile { get; set; }

        /// <summary>Keep the entered card as a saved payment when the order is placed.</summary>
        public bool StorePaymentProfile { get; set; }
    }
}
