namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A message sent to a user; on a quote, CustomerOrderId is the quote's id and Process "RFQ".
    /// </summary>
    public class MessageDto
    {
        public string Id { get; set; }

        public string CustomerOrderId { get; set; }

        public string ToUserProfileName { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public string Process { get; set; }

        public DateTimeOffset? CreatedDate { get; set; }
    }
}
