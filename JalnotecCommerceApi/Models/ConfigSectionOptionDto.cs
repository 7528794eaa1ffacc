namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One option of a configuration section; Price is added to the product's price.
    /// </summary>
    public class ConfigSectionOptionDto
    {
        public Guid SectionOptionId { get; set; }

        public string SectionName { get; set; }

        public string Description { get; set; }

        public decimal Price { get; set; }

        public string PriceDisplay { get; set; }

        public bool Selected { get; set; }
    }
}
