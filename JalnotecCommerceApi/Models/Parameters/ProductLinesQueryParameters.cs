namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// A brand's product lines, a page at a time.
    /// </summary>
    public class ProductLinesQueryParameters
    {
        public Guid BrandId { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }
    }
}
