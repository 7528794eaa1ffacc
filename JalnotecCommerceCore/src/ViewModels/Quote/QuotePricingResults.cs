namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// IsCancel is true when the pricing screen closed without saving.
    /// </summary>
    public class QuotePricingResults
    {
        public bool IsCancel;
    }
}
