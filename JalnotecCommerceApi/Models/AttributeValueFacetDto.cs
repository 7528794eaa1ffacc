namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One attribute value of a facet, with how many listed products have it.
    /// </summary>
    public class AttributeValueFacetDto
    {
        public Guid AttributeValueId { get; set; }

        public string Value { get; set; }

        public string ValueDisplay { get; set; }

        public int SortOrder { get; set; }

        public int Count { get; set; }

        public bool Selected { get; set; }
    }
}
