namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One image of a product in three sizes.
    /// </summary>
    public class ProductImage
    {
        public Guid Id { get; set; }

        public int SortOrder { get; set; }

        public string SmallImagePath { get; set; }

        public string MediumImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public string AltText { get; set; }
    }
}
