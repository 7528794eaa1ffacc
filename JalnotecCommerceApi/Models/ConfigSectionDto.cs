namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// One section of a configured product and its options.
    /// </summary>
    public class ConfigSectionDto
    {
        public string SectionName { get; set; }

        public IList<ConfigSectionOptionDto> Options { get; set; }
    }
}
