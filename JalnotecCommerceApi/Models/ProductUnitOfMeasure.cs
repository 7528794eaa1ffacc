namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A unit a product is sold in, with how many base units it holds.
    /// </summary>
    public class ProductUnitOfMeasure
    {
        public string UnitOfMeasure { get; set; }

        public string UnitOfMeasureDisplay { get; set; }

        public string Description { get; set; }

        public decimal QtyPerBaseUnitOfMeasure { get; set; }

        public bool IsDefault { get; set; }

        public AvailabilityDto Availability { get; set; }
    }
}
