namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A product attribute (e.g. Voltage) with the product's values for it.
    /// </summary>
    public class AttributeType
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public int SortOrder { get; set; }

        public List<AttributeValue> AttributeValues { get; set; }
    }
}
