namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A catalog category; SubCategories is filled as deep as the query asked.
    /// </summary>
    public class Category
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        /// <summary>The category's page on the website.</summary>
        public string Path { get; set; }

        public string SmallImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public string MobileBannerImageUrl { get; set; }

        public string MobilePrimaryText { get; set; }

        public string MobileSecondaryText { get; set; }

        public string MobileTextJustification { get; set; }

        /// <summary>Hex colour of the banner texts, e.g. "#FFFFFF".</summary>
        public string MobileTextColor { get; set; }

        public List<Category> SubCategories { get; set; }
    }
}
