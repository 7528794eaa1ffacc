namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// A page of wish lists.
    /// </summary>
    public class WishListCollectionModel
    {
        public List<WishList> WishListCollection { get; set; }

        public Pagination Pagination { get; set; }
    }
}
