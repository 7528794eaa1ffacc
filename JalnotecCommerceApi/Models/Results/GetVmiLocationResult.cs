namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of VMI locations.
    /// </summary>
    public class GetVmiLocationResult
    {
        public List<VmiLocationModel> VmiLocations { get; set; }

        public Pagination Pagination { get; set; }
    }
}
