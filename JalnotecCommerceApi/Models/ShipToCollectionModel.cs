namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of ship-tos.
    /// </summary>
    public class ShipToCollectionModel
    {
        public List<ShipTo> ShipTos { get; set; }

        public Pagination Pagination { get; set; }
    }
}
