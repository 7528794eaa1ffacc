/*
 * Carries the navigation arguments for a product list. ListType selects the kind of listing, and
 * the other fields supply whichever category, brand, brand category, product line or search query
 * that kind needs.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    using Brand = Jalnotec.Commerce.API.Models.Brand;

    public class ProductListViewModelParameter
    {
        public enum ProductListType
        {
            CategoryProducts,
            ShopBrandProducts,
            ShopBrandCategoryProducts,
            ShopBrandProductLineProducts,
            SearchProducts
        }

        public ProductListType ListType;
        public Category Category;
        public Brand Brand;
        public BrandCategory BrandCategory;
        public BrandProductLine BrandProductLine;
        public string SearchQuery;
        public bool ShouldInitiateScanning;
    }
}
