namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Query for one cart by id. Expand names the parts to include: "cartlines", "costcodes",
    /// "shipping", "tax", "carriers", "paymentoptions".
    /// </summary>
    public class CartDetailQueryParameters
    {
        public Guid CartId { get; set; }

        public List<string> Expand { get; set; }
    }
}
