namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// A page of the lines of one wish list.
    /// </summary>
    public class WishListLineCollectionModel
    {
        public List<WishListLine> WishListLines { get; set; }

        public Pagination Pagination { get; set; }
    }
}
