namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Products to add to a wish list, in the shape of cart lines.
    /// </summary>
    public class WishListAddToCartCollection
    {
        public List<AddCartLine> WishListLines { get; set; }
    }
}
