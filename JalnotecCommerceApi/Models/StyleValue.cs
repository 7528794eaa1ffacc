namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// One value of a style trait (e.g. Size: Medium).
    /// </summary>
    public class StyleValue
    {
        public Guid StyleTraitId { get; set; }

        public string StyleTraitName { get; set; }

        public Guid StyleTraitValueId { get; set; }

        public string Value { get; set; }

        public string ValueDisplay { get; set; }

        public int SortOrder { get; set; }
    }
}
