using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// The quote line a sales representative prices, and the quote it belongs to.
    /// </summary>
    public class QuotePricingParameters
    {
        public string QuoteId;

        public QuoteLine QuoteLine;
    }
}
