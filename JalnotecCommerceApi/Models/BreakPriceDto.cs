namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// The unit price from a quantity on.
    /// </summary>
    public class BreakPriceDto
    {
        public decimal BreakQty { get; set; }

        public string BreakQtyDisplay { get; set; }

        public decimal BreakPrice { get; set; }

        public string BreakPriceDisplay { get; set; }
    }
}
