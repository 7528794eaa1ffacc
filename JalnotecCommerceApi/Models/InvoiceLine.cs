/*
 * One invoice line: product, quantity and prices, each price kept both as a number and as text for
 * display.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// One line of an invoice.
    /// </summary>
    public class InvoiceLine : BaseModel
    {
        public string Id { get; set; }

        public int LineNumber { get; set; }

        public string ProductId { get; set; }

        public string ProductErpNumber { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Decimal, so quantities in fractional units fit; counted in UnitOfMeasure.
        /// </summary>
        public decimal QtyInvoiced { get; set; }

        public string UnitOfMeasure { get; set; }

        /// <summary>Regular unit price, before the line discount.</summary>
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Text form of UnitPrice for display.
        /// </summary>
        public string UnitPriceDisplay { get; set; }

        /// <summary>Discount per unit.</summary>
        public decimal DiscountAmount { get; set; }

        /// <summary>
        /// Nullable, unlike DiscountAmount, so a line can carry a per-unit discount amount with no
        /// percentage.
        /// </summary>
        public decimal? DiscountPercent { get; set; }

        public decimal UnitNetPrice { get; set; }

        /// <summary>
        /// Text form of UnitNetPrice for display.
        /// </summary>
        public string UnitNetPriceDisplay { get; set; }

        /// <summary>
        /// Line total, shown through TotalNetPriceDisplay.
        /// </summary>
        public decimal TotalNetPrice { get; set; }

        public string TotalNetPriceDisplay { get; set; }
    }
}
