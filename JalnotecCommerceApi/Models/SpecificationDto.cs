namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A titled block of product information (HTML).
    /// </summary>
    public class SpecificationDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string NameDisplay { get; set; }

        public string HtmlContent { get; set; }

        public int SortOrder { get; set; }
    }
}
