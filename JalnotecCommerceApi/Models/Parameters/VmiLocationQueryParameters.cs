namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System.Collections.Generic;

    /// <summary>
    /// Page of the user's VMI locations; expand "customer" adds each location's customer.
    /// </summary>
    public class VmiLocationQueryParameters
    {
        public int Page { get; set; } = 1;

        public int PageSize { get; set; } = 16;

        public List<string> Expand { get; set; }
    }
}
