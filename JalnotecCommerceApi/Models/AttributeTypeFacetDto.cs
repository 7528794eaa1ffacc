namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An attribute the listed products can be narrowed by, with its values.
    /// </summary>
    public class AttributeTypeFacetDto
    {
        public Guid AttributeTypeId { get; set; }

        public string Name { get; set; }

        public string NameDisplay { get; set; }

        public int Sort { get; set; }

        public List<AttributeValueFacetDto> AttributeValueFacets { get; set; }
    }
}
