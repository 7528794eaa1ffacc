namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A message on a quote, between the buyer and the sales rep.
    /// </summary>
    public class QuoteMessage
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Body { get; set; }

        public DateTimeOffset CreatedDate { get; set; }
    }
}
