namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of warehouses, nearest first.
    /// </summary>
    public class GetWarehouseCollectionResult
    {
        public List<Warehouse> Warehouses { get; set; }

        public Pagination Pagination { get; set; }
    }
}
