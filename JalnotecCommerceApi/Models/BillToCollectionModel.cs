namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of bill-tos.
    /// </summary>
    public class BillToCollectionModel
    {
        public List<BillTo> BillTos { get; set; }

        public Pagination Pagination { get; set; }
    }
}
