namespace Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails
{
    /// <summary>
    /// Which card fields the payment view shows.
    /// </summary>
    public enum TokenExViewMode
    {
        /// <summary>
        /// Includes Card Number and CVV
        /// </summary>
        Full = 0,

        /// <summary>
        /// Card Number only
        /// </summary>
        Number = 1,

        /// <summary>
        /// CVV only
        /// </summary>
        Cvv = 2
    }
}
