/*
 * Builds category urls and passes them to the base class's GetAsyncWithCachedResponse. The list
 * endpoint is unwrapped to a List of Category, while the single-category endpoint is returned as
 * is. HasCategoryCache asks the base class about the same url that GetCategory requests, which is
 * why both share CategoryUrl.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Categories: GET /api/v1/categories?parentId=..&amp;maxDepth=.. and GET /api/v1/categories/{id}.
    /// </summary>
    public class CategoryService : ServiceBase, ICategoryService
    {
        private const string CategoriesUrl = "/api/v1/categories";

        public CategoryService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        /// <summary>
        /// depth is always sent as maxDepth, while a null categoryId omits parentId. For example,
        /// the defaults give "?maxDepth=1".
        /// </summary>
        public async Task<List<Category>> GetCategoryList(Guid? categoryId = null, int depth = 1)
        {
            var query = new CatalogQueryString()
                .Add("parentId", categoryId)
                .Add("maxDepth", depth);
            var result = await GetAsyncWithCachedResponse<GetCategoryCollectionResult>(CategoriesUrl + query).ConfigureAwait(false);

            // A null result gives a null list rather than an empty one.
            return result?.Categories;
        }

        public Task<Category> GetCategory(Guid categoryId)
        {
            return GetAsyncWithCachedResponse<Category>(CategoryUrl(categoryId));
        }

        public Task<bool> HasCategoryCache(Guid categoryId)
        {
            return HasCachedResponse(CategoryUrl(categoryId));
        }

        private static string CategoryUrl(Guid categoryId)
        {
            return $"{CategoriesUrl}/{categoryId}";
        }
    }
}
