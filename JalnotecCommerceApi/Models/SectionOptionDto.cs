namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// An option chosen in one section of a configured product.
    /// </summary>
    public class SectionOptionDto
    {
        public Guid? SectionOptionId { get; set; }

        public string SectionName { get; set; }

        public string Description { get; set; }
    }
}
