namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A way to pay for a cart: on account, by PO, by a new card or by a saved card (payment
    /// profile).
    /// </summary>
    public class PaymentMethodDto
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsCreditCard { get; set; }

        /// <summary>A saved card; its Name is the payment profile id.</summary>
        public bool IsPaymentProfile { get; set; }

        public string CardType { get; set; }
    }
}
