namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A horizontal list of products from one source (CarouselType). Featured category uses the
    /// first selected category; top sellers use the selected categories when
    /// DisplayTopSellersFrom is Selected.
    /// </summary>
    public class ProductCarouselWidget : Widget
    {
        public string Title { get; set; }

        public ProductCarouselType CarouselType { get; set; }

        public TopSellersCategoriesSpan DisplayTopSellersFrom { get; set; }

        public List<Guid> SelectedCategoryIds { get; set; }

        public int? NumberOfProductsToDisplay { get; set; }

        public bool DisplayPrice { get; set; }

        public bool DisplayPartNumbers { get; set; }
    }
}
