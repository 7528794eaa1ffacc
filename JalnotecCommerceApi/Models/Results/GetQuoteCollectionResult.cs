namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of quotes.
    /// </summary>
    public class GetQuoteCollectionResult
    {
        public List<QuoteDto> Quotes { get; set; }

        public Pagination Pagination { get; set; }
    }
}
