namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// A page of something kept at one VMI location.
    /// </summary>
    public class BaseVmiLocationQueryParameters
    {
        public Guid VmiLocationId { get; set; }

        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 16;
    }
}
