namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of carts (saved orders, requisitions...).
    /// </summary>
    public class CartCollectionModel : BaseModel
    {
        public IList<Cart> Carts { get; set; }

        public Pagination Pagination { get; set; }
    }
}
