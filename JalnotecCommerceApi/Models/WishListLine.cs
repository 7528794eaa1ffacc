namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A product on a wish list, with its price and stock as the server sees them now.
    /// </summary>
    public class WishListLine
    {
        public Guid Id { get; set; }

        public Guid ProductId { get; set; }

        public string ShortDescription { get; set; }

        public string SmallImagePath { get; set; }

        public string ERPNumber { get; set; }

        public string ManufacturerItem { get; set; }

        /// <summary>The customer's own part number.</summary>
        public string CustomerName { get; set; }

        public Brand Brand { get; set; }

        public string Notes { get; set; }

        public decimal QtyOrdered { get; set; }

        public string UnitOfMeasure { get; set; }

        public ProductPriceDto Pricing { get; set; }

        public AvailabilityDto Availability { get; set; }

        public bool QuoteRequired { get; set; }

        public bool CanAddToCart { get; set; }

        public bool CanEnterQuantity { get; set; }

        public bool IsActive { get; set; }

        public bool IsDiscontinued { get; set; }

        public bool IsVisible { get; set; }

        public bool TrackInventory { get; set; }

        public DateTimeOffset CreatedOn { get; set; }

        /// <summary>Extra product fields by name (e.g. "ProductCode").</summary>
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}
