namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Lines of a cart.
    /// </summary>
    public class CartLineCollectionModel : BaseModel
    {
        public List<CartLine> CartLines { get; set; }
    }
}
