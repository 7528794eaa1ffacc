namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A product's availability in one unit of measure.
    /// </summary>
    public class InventoryAvailabilityDto
    {
        public string UnitOfMeasure { get; set; }

        public AvailabilityDto Availability { get; set; }
    }
}
