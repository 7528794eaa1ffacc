/*
 * Holds one flag that tells whether a checkout has finished.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout
{
    public class CheckoutResult
    {
        public bool IsCompleted { get; set; }
    }
}
