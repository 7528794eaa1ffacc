namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A product's stock per warehouse in one unit of measure.
    /// </summary>
    public class InventoryWarehousesDto
    {
        public string UnitOfMeasure { get; set; }

        public List<WarehouseDto> WarehouseDtos { get; set; }
    }
}
