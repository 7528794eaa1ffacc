namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Options of a single product request.
    /// </summary>
    public class ProductQueryParameters
    {
        /// <summary>Comma separated parts to fill, e.g. "pricing,brand", "warehouses", "styledproducts".</summary>
        public string Expand { get; set; }

        /// <summary>The unit pricing, availability and warehouse stock are given in.</summary>
        public string UnitOfMeasure { get; set; }

        public bool ReplaceProducts { get; set; }
    }
}
