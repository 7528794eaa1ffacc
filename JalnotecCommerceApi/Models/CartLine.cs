namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One line of a cart, priced by the server.
    /// </summary>
    public class CartLine : BaseModel
    {
        public string Id { get; set; }

        public Guid? ProductId { get; set; }

        public string ProductUri { get; set; }

        public string ShortDescription { get; set; }

        public string SmallImagePath { get; set; }

        public string ErpNumber { get; set; }

        public string ManufacturerItem { get; set; }

        /// <summary>The customer's own part number.</summary>
        public string CustomerName { get; set; }

        public Brand Brand { get; set; }

        public string Notes { get; set; }

        public decimal QtyOrdered { get; set; }

        public decimal QtyOnHand { get; set; }

        public decimal QtyPerBaseUnitOfMeasure { get; set; }

        public string UnitOfMeasure { get; set; }

        public string UnitOfMeasureDisplay { get; set; }

        public string UnitOfMeasureDescription { get; set; }

        public ProductPriceDto Pricing { get; set; }

        public AvailabilityDto Availability { get; set; }

        /// <summary>The status of the cart the line is in.</summary>
        public string Status { get; set; }

        public bool IsActive { get; set; }

        public bool IsRestricted { get; set; }

        public bool IsPromotionItem { get; set; }

        public bool IsDiscounted { get; set; }

        public bool QuoteRequired { get; set; }

        public bool CanBackOrder { get; set; }

        public bool HasInsufficientInventory { get; set; }

        /// <summary>The server changed the quantity asked for (e.g. to a multiple of the unit).</summary>
        public bool IsQtyAdjusted { get; set; }
    }
}
