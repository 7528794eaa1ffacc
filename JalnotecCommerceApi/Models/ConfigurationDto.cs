namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The sections of a configured product; a fixed configuration cannot be changed.
    /// </summary>
    public class ConfigurationDto
    {
        public bool IsFixed { get; set; }

        public IList<ConfigSectionDto> Sections { get; set; }
    }
}
