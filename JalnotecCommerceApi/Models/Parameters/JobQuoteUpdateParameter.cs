namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System.Collections.Generic;

    /// <summary>
    /// Quantities to generate an order with from an active job quote.
    /// </summary>
    public class JobQuoteUpdateParameter
    {
        public string JobQuoteId { get; set; }

        public List<JobQuoteLineUpdate> JobQuoteLineCollection { get; set; }
    }
}
