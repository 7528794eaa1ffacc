/*
 * Maps each brand lookup to a url under /api/v1/brands and builds its query string with
 * CatalogQueryString. The url is then passed to the base class's GetAsyncWithCachedResponse.
 * Methods that need a parameters object return a completed null task when it is missing, and send
 * no request. GetBrands instead reads its parameters through null-conditionals, so it still sends
 * the bare url.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Brands: GET /api/v1/brands, /api/v1/brands/{id}, /api/v1/brands/{id}/categories,
    /// /api/v1/brands/{id}/categories/{categoryId} and /api/v1/brands/{id}/productlines.
    /// </summary>
    public class BrandService : ServiceBase, IBrandService
    {
        private const string BrandsUrl = "/api/v1/brands";

        public BrandService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        /// <summary>
        /// With null parameters all three values are null and left out, so the request url is just
        /// "/api/v1/brands".
        /// </summary>
        public Task<GetBrandsResult> GetBrands(BrandsQueryParameters parameters)
        {
            var query = new CatalogQueryString()
                .Add("startsWith", parameters?.StartsWith)
                .Add("page", parameters?.Page)
                .Add("pageSize", parameters?.PageSize);

            return GetAsyncWithCachedResponse<GetBrandsResult>(BrandsUrl + query);
        }

        public Task<Brand> GetBrand(Guid brandId)
        {
            // The Guid is interpolated in its default hyphenated form, with no braces.
            return GetAsyncWithCachedResponse<Brand>($"{BrandsUrl}/{brandId}");
        }

        public Task<GetBrandCategoriesResult> GetBrandCategories(BrandCategoriesQueryParameter parameters)
        {
            if (parameters == null)
            {
                return Task.FromResult<GetBrandCategoriesResult>(null);
            }

            var query = new CatalogQueryString()
                .Add("maximumDepth", parameters.MaximumDepth)
                .Add("page", parameters.Page)
                .Add("pageSize", parameters.PageSize);

            // A non-empty query string already starts with "?", so it is appended straight after
            // "/categories". With all values null, the url ends at "/categories".
            return GetAsyncWithCachedResponse<GetBrandCategoriesResult>($"{BrandsUrl}/{parameters.BrandId}/categories{query}");
        }

        public Task<GetBrandSubCategoriesResult> GetBrandCategorySubCategories(BrandCategoriesQueryParameter parameters)
        {
            // A category id is also required here: null parameters or a null CategoryId both
            // return null without a request. Only maximumDepth is sent; Page and PageSize are
            // ignored by this method.
            if (parameters?.CategoryId == null)
            {
                return Task.FromResult<GetBrandSubCategoriesResult>(null);
            }

            var query = new CatalogQueryString()
                .Add("maximumDepth", parameters.MaximumDepth);

            return GetAsyncWithCachedResponse<GetBrandSubCategoriesResult>($"{BrandsUrl}/{parameters.BrandId}/categories/{parameters.CategoryId.Value}{query}");
        }

        public Task<GetBrandProductLinesResult> GetBrandProductLines(ProductLinesQueryParameters parameters)
        {
            if (parameters == null)
            {
                return Task.FromResult<GetBrandProductLinesResult>(null);
            }

            var query = new CatalogQueryString()
                .Add("page", parameters.Page)
                .Add("pageSize", parameters.PageSize);

            // BrandId is interpolated into the path without any check in this method.
            return GetAsyncWithCachedResponse<GetBrandProductLinesResult>($"{BrandsUrl}/{parameters.BrandId}/productlines{query}");
        }
    }
}
