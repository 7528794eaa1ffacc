/*
 * Reads products and posts real-time pricing and inventory requests. The product list URL is built
 * only in ProductsUrlOf. The cached read, the uncached read and the HasCachedResponse check all
 * use it, so the same parameters always give the same URL string. GetProduct builds its own query
 * for one product, and the pricing and inventory posts replace a null input with an empty body.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Products: GET /api/v1/products, GET /api/v1/products/{id},
    /// POST /api/v1/realtimepricing and POST /api/v1/realtimeinventory.
    /// </summary>
    public class ProductService : ServiceBase, IProductService
    {
        private const string ProductsUrl = "/api/v1/products";
        private const string RealTimePricingUrl = "/api/v1/realtimepricing";
        private const string RealTimeInventoryUrl = "/api/v1/realtimeinventory";

        public ProductService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<GetProductCollectionResult> GetProducts(ProductsQueryParameters parameters)
        {
            // Shares ProductsUrlOf with the two methods below, so a cache check matches the URL
            // this read would request.
            return GetAsyncWithCachedResponse<GetProductCollectionResult>(ProductsUrlOf(parameters));
        }

        public Task<GetProductCollectionResult> GetProductsNoCache(ProductsQueryParameters parameters)
        {
            return GetAsyncNoCache<GetProductCollectionResult>(ProductsUrlOf(parameters));
        }

        public Task<bool> HasProductsCache(ProductsQueryParameters parameters)
        {
            return HasCachedResponse(ProductsUrlOf(parameters));
        }

        public Task<GetProductResult> GetProduct(Guid productId, ProductQueryParameters parameters = null)
        {
            // ReplaceProducts is passed as null when there are no parameters, so no value is
            // forced for it.
            var query = new CatalogQueryString()
                .Add("expand", parameters?.Expand)
                .Add("unitOfMeasure", parameters?.UnitOfMeasure)
                .Add("replaceProducts", parameters == null ? (bool?)null : parameters.ReplaceProducts);

            // The query builder is interpolated straight after the product id, and its text
            // supplies any query string.
            return GetAsyncWithCachedResponse<GetProductResult>($"{ProductsUrl}/{productId}{query}");
        }

        public Task<GetRealTimePricingResult> GetProductRealTimePrices(IList<ProductPriceQueryParameter> parameters)
        {
            // A null parameter list is replaced with an empty list, so a body is always posted.
            return PostAsyncNoCache<GetRealTimePricingResult>(RealTimePricingUrl, parameters ?? new List<ProductPriceQueryParameter>());
        }

        public Task<GetRealTimeInventoryResult> GetProductRealTimeInventory(RealTimeInventoryParameters parameters)
        {
            // A null parameter object is replaced with a new, default RealTimeInventoryParameters.
            return PostAsyncNoCache<GetRealTimeInventoryResult>(RealTimeInventoryUrl, parameters ?? new RealTimeInventoryParameters());
        }

        private static string ProductsUrlOf(ProductsQueryParameters parameters)
        {
            // Null parameters request the bare products URL.
            if (parameters == null)
            {
                return ProductsUrl;
            }

            // Each parameter is handed to CatalogQueryString under its query name, and the order
            // of the calls follows the order of Add below.
            var query = new CatalogQueryString()
                .Add("query", parameters.Query)
                .Add("searchWithin", parameters.SearchWithin)
                .Add("categoryId", parameters.CategoryId)
                .Add("brandIds", parameters.BrandIds)
                .Add("productLineIds", parameters.ProductLineIds)
                .Add("attributeValueIds", parameters.AttributeValueIds)
                .Add("filter", parameters.Filter)
                .Add("topSellersMaxResults", parameters.TopSellersMaxResults)
                .Add("topSellersCategoryIds", parameters.TopSellersCategoryIds)
                .Add("page", parameters.Page)
                .Add("pageSize", parameters.PageSize)
                .Add("sort", parameters.Sort)
                .Add("expand", parameters.Expand)
                .Add("includeSuggestions", parameters.IncludeSuggestions)
                .Add("includeAlternateInventory", parameters.IncludeAlternateInventory)
                .Add("applyPersonalization", parameters.ApplyPersonalization ? (bool?)true : null)
                .Add("makeBrandUrls", parameters.MakeBrandUrls);

            // The builder's text is appended directly to the base URL.
            return ProductsUrl + query;
        }
    }
}
