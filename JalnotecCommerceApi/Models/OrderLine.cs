/*
 * One order line: which product, how much was ordered and shipped, and list and net prices, each
 * price paired with a display string.
 */
namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// One line of an order.
    /// </summary>
    public class OrderLine : BaseModel
    {
        public string Id { get; set; }

        public int LineNumber { get; set; }

        /// <summary>The product's id as GUID text.</summary>
        public string ProductId { get; set; }

        /// <summary>
        /// ProductId, ProductUri and ProductErpNumber all name the same product in different forms.
        /// </summary>
        public string ProductUri { get; set; }

        public string ProductErpNumber { get; set; }

        public string ShortDescription { get; set; }

        public string SmallImagePath { get; set; }

        public string ManufacturerItem { get; set; }

        public string CustomerProductNumber { get; set; }

        /// <summary>
        /// Decimal, so fractional quantities fit; counted in UnitOfMeasure, while
        /// UnitOfMeasureDisplay holds the text shown.
        /// </summary>
        public decimal QtyOrdered { get; set; }

        /// <summary>
        /// A separate figure from QtyOrdered, so a partly shipped line shows both.
        /// </summary>
        public decimal QtyShipped { get; set; }

        public string UnitOfMeasure { get; set; }

        public string UnitOfMeasureDisplay { get; set; }

        /// <summary>
        /// List price per unit; UnitNetPrice and TotalNetPrice are the net figures.
        /// </summary>
        public decimal UnitListPrice { get; set; }

        public string UnitListPriceDisplay { get; set; }

        public decimal UnitNetPrice { get; set; }

        public string UnitNetPriceDisplay { get; set; }

        /// <summary>
        /// Line total, shown through TotalNetPriceDisplay.
        /// </summary>
        public decimal TotalNetPrice { get; set; }

        public string TotalNetPriceDisplay { get; set; }

        public string Notes { get; set; }
    }
}
