namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A catalog category as seen from a brand: only categories holding the brand's products.
    /// </summary>
    public class BrandCategory
    {
        public Guid BrandId { get; set; }

        public Guid CategoryId { get; set; }

        public string CategoryName { get; set; }

        public string CategoryShortDescription { get; set; }

        public string FeaturedImagePath { get; set; }

        /// <summary>The brand's product list page for the category on the website.</summary>
        public string ProductListPagePath { get; set; }

        /// <summary>Set by the app while the category's list is loading.</summary>
        public bool IsLoading { get; set; }

        /// <summary>A brand subcategory as a BrandCategory, to list or open it.</summary>
        public static BrandCategory MapCategoryToBrandCategory(BrandSubCategory category)
        {
            if (category == null)
            {
                return null;
            }

            return new BrandCategory
            {
                BrandId = category.BrandId,
                CategoryId = category.CategoryId,
                CategoryName = category.CategoryName,
                CategoryShortDescription = category.CategoryShortDescription,
                FeaturedImagePath = category.FeaturedImagePath,
                ProductListPagePath = category.ProductListPagePath
            };
        }
    }
}
