namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// An accepted job quote: an active job that orders are generated from, line by line, until
    /// the quoted quantities are used up or the job expires.
    /// </summary>
    public class JobQuoteDto : QuoteDto
    {
        public List<JobQuoteLine> JobQuoteLineCollection { get; set; }
    }
}
