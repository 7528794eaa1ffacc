namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A promotion applied to a cart or an order.
    /// </summary>
    public class Promotion : BaseModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string PromotionCode { get; set; }

        /// <summary>The discount it gives (a positive amount).</summary>
        public decimal Amount { get; set; }

        public string AmountDisplay { get; set; }

        /// <summary>True when the discount is taken off shipping rather than off the order.</summary>
        public bool IsShippingDiscount { get; set; }
    }
}
