namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A brand of the catalog.
    /// </summary>
    public class Brand
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>The brand's page on the website.</summary>
        public string DetailPagePath { get; set; }

        /// <summary>The brand's own website.</summary>
        public string ExternalUrl { get; set; }

        public string LogoSmallImagePath { get; set; }

        public string LogoLargeImagePath { get; set; }

        public string FeaturedImagePath { get; set; }

        public string FeaturedImageAltText { get; set; }

        /// <summary>The brand's description (HTML).</summary>
        public string HtmlContent { get; set; }
    }
}
