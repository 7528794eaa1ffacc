namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A quote: a cart sent to a sales rep for pricing. Its lines are priced quote lines, and once
    /// it is sent back the buyer accepts it through checkout like a cart (Id is that cart's id).
    /// </summary>
    public class QuoteDto : Cart
    {
        public string QuoteNumber { get; set; }

        /// <summary>"Quote" for a sales quote, "Job" for a job quote.</summary>
        public string Type { get; set; }

        public string TypeDisplay { get; set; }

        public string StatusDisplay { get; set; }

        public bool IsJobQuote { get; set; }

        public string JobName { get; set; }

        /// <summary>The sales rep may still change it (lines, prices, expiration).</summary>
        public bool IsEditable { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }

        /// <summary>Customer (bill-to) number and name.</summary>
        public string CustomerNumber { get; set; }

        public string CustomerName { get; set; }

        public string ShipToFullAddress { get; set; }

        /// <summary>The user the quote is for.</summary>
        public string UserName { get; set; }

        /// <summary>Who asked for it: the buyer, or the sales rep who made it for the user.</summary>
        public string InitiatedByUserName { get; set; }

        public string SalespersonNumber { get; set; }

        public string SalespersonName { get; set; }

        public List<QuoteLine> QuoteLineCollection { get; set; }

        public List<QuoteMessage> MessageCollection { get; set; }

        /// <summary>How the sales rep may price all lines at once (QuoteAll).</summary>
        public List<CalculationMethod> CalculationMethods { get; set; }
    }
}
