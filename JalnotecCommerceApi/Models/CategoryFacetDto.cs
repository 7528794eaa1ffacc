namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A category the listed products can be narrowed to, with how many of them it holds.
    /// </summary>
    public class CategoryFacetDto
    {
        public Guid CategoryId { get; set; }

        public string ShortDescription { get; set; }

        public int Count { get; set; }

        public bool Selected { get; set; }
    }
}
