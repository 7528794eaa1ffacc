namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Turns a cart into a quote request ("current" for the live cart).
    /// </summary>
    public class RequesteAQuoteParameters
    {
        public string QuoteId { get; set; }

        public bool IsJobQuote { get; set; }

        public string JobName { get; set; }

        public string Note { get; set; }
    }
}
