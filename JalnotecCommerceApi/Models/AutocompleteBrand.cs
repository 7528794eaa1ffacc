namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A brand, or one of its product lines when ProductLineId is set, suggested while typing.
    /// </summary>
    public class AutocompleteBrand
    {
        public Guid Id { get; set; }

        /// <summary>The brand's name.</summary>
        public string Title { get; set; }

        public string Image { get; set; }

        public Guid? ProductLineId { get; set; }

        public string ProductLineName { get; set; }
    }
}
