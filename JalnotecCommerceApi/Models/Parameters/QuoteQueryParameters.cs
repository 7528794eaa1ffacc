namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Filter and page of the quote list. Empty values do not filter.
    /// </summary>
    public class QuoteQueryParameters
    {
        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 16;

        public List<string> Expand { get; set; }

        /// <summary>Part of a quote number.</summary>
        public string QuoteNumber { get; set; }

        /// <summary>Customer (bill-to) number.</summary>
        public string CustomerId { get; set; }

        /// <summary>User name of the user the quote is for.</summary>
        public string UserId { get; set; }

        public string SalesRepNumber { get; set; }

        /// <summary>QuoteStatus names.</summary>
        public List<string> Statuses { get; set; }

        /// <summary>Quote types: "Quote", "Job".</summary>
        public List<string> Types { get; set; }

        /// <summary>Requested on or after.</summary>
        public DateTimeOffset? FromDate { get; set; }

        /// <summary>Requested on or before.</summary>
        public DateTimeOffset? ToDate { get; set; }

        public DateTimeOffset? ExpireFromDate { get; set; }

        public DateTimeOffset? ExpireToDate { get; set; }
    }
}
