namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One value of an attribute type.
    /// </summary>
    public class AttributeValue
    {
        public Guid Id { get; set; }

        public string Value { get; set; }

        public string ValueDisplay { get; set; }

        public int SortOrder { get; set; }
    }
}
