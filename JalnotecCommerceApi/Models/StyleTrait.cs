namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A variant dimension of a style parent (e.g. Size) and the values its variants use.
    /// </summary>
    public class StyleTrait
    {
        public Guid StyleTraitId { get; set; }

        public string Name { get; set; }

        public string NameDisplay { get; set; }

        public int SortOrder { get; set; }

        public List<StyleValue> StyleValues { get; set; }
    }
}
