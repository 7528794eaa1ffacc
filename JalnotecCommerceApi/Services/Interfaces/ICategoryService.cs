namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The catalog's category tree.
    /// </summary>
    public interface ICategoryService
    {
        /// <summary>
        /// The subcategories of a category (the top categories when categoryId is null), each with
        /// its own subcategories down to depth levels in all. Null on failure with no cache.
        /// </summary>
        Task<List<Category>> GetCategoryList(Guid? categoryId = null, int depth = 1);

        /// <summary>One category with its direct subcategories; null when not found.</summary>
        Task<Category> GetCategory(Guid categoryId);

        /// <summary>Whether GetCategory has a cached answer for this category.</summary>
        Task<bool> HasCategoryCache(Guid categoryId);
    }
}
