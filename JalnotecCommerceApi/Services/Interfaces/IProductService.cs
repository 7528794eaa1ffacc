namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Catalog products: lists and searches, single products, real-time prices and stock.
    /// </summary>
    public interface IProductService
    {
        /// <summary>A page of products (cached for offline use); null on failure with no cache.</summary>
        Task<GetProductCollectionResult> GetProducts(ProductsQueryParameters parameters);

        /// <summary>A page of products, always from the server (e.g. recently viewed).</summary>
        Task<GetProductCollectionResult> GetProductsNoCache(ProductsQueryParameters parameters);

        /// <summary>Whether GetProducts has a cached answer for these parameters.</summary>
        Task<bool> HasProductsCache(ProductsQueryParameters parameters);

        /// <summary>One product; null when not found or on failure with no cache.</summary>
        Task<GetProductResult> GetProduct(Guid productId, ProductQueryParameters parameters = null);

        /// <summary>Prices for quantities and units; null on failure.</summary>
        Task<GetRealTimePricingResult> GetProductRealTimePrices(IList<ProductPriceQueryParameter> parameters);

        /// <summary>Current stock of products; null on failure.</summary>
        Task<GetRealTimeInventoryResult> GetProductRealTimeInventory(RealTimeInventoryParameters parameters);
    }
}
