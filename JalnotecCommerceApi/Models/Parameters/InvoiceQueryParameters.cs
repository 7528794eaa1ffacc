namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// Query (and filter) for a page of the customer's invoices.
    /// </summary>
    public class InvoiceQueryParameters
    {
        public int? Page { get; set; }

        public int? PageSize { get; set; }

        /// <summary>Sort value, e.g. "InvoiceDate DESC".</summary>
        public string Sort { get; set; }

        public string InvoiceNumber { get; set; }

        public string PoNumber { get; set; }

        public string OrderNumber { get; set; }

        /// <summary>Ship-to to keep; "-1" (or empty) keeps every ship-to.</summary>
        public string CustomerSequence { get; set; }

        public bool ShowOpenOnly { get; set; }

        public DateTime? FromDate { get; set; }

        public DateTime? ToDate { get; set; }
    }
}
