namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// One variant of a style parent product, with the style values that pick it.
    /// </summary>
    public class StyledProduct : BaseModel
    {
        public Guid ProductId { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        public string ERPNumber { get; set; }

        public string SmallImagePath { get; set; }

        public string MediumImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public bool QuoteRequired { get; set; }

        public IList<StyleValue> StyleValues { get; set; }

        public AvailabilityDto Availability { get; set; }
    }
}
