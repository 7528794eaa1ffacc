namespace Jalnotec.Commerce.API.Models.Results
{
    /// <summary>
    /// One product.
    /// </summary>
    public class GetProductResult
    {
        public Product Product { get; set; }
    }
}
