namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Brands with their categories and product lines.
    /// </summary>
    public interface IBrandService
    {
        /// <summary>A page of brands by name.</summary>
        Task<GetBrandsResult> GetBrands(BrandsQueryParameters parameters);

        /// <summary>One brand; null when not found.</summary>
        Task<Brand> GetBrand(Guid brandId);

        /// <summary>The top categories holding the brand's products.</summary>
        Task<GetBrandCategoriesResult> GetBrandCategories(BrandCategoriesQueryParameter parameters);

        /// <summary>The subcategories of parameters.CategoryId holding the brand's products.</summary>
        Task<GetBrandSubCategoriesResult> GetBrandCategorySubCategories(BrandCategoriesQueryParameter parameters);

        /// <summary>A page of the brand's product lines.</summary>
        Task<GetBrandProductLinesResult> GetBrandProductLines(ProductLinesQueryParameters parameters);
    }
}
