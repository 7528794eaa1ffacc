namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of dealers, nearest first.
    /// </summary>
    public class GetDealerCollectionResult
    {
        public List<Dealer> Dealers { get; set; }

        public Pagination Pagination { get; set; }
    }
}
