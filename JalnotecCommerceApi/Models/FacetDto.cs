namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A brand or product line the listed products can be narrowed to.
    /// </summary>
    public class FacetDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Count { get; set; }

        public bool Selected { get; set; }
    }
}
