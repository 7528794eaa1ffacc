namespace Jalnotec.Commerce.API.Models.ContentManagement.Pages
{
    using System;
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;

    /// <summary>
    /// Settings of a page widget; each widget type uses its own subset.
    /// </summary>
    public class PageWidgetFields
    {
        // Carousel
        public float? TimerSpeed { get; set; }

        public float? AnimationSpeed { get; set; }

        public List<PageSlide> Slides { get; set; }

        // Actions
        public ActionsWidgetLayout Layout { get; set; }

        public List<PageLink> Links { get; set; }

        // Product carousel
        public ProductCarouselType CarouselType { get; set; }

        public TopSellersCategoriesSpan DisplayProductsFrom { get; set; }

        public List<Guid> SelectedCategoryIds { get; set; }

        public bool ShowPrice { get; set; }

        public bool ShowPartNumbers { get; set; }

        // Search history
        public int? PreviousSearches { get; set; }
    }
}
