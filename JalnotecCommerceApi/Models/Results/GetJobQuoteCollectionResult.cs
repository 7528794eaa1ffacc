namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// The user's active job quotes (not paged).
    /// </summary>
    public class GetJobQuoteCollectionResult
    {
        public List<JobQuoteDto> JobQuotes { get; set; }
    }
}
