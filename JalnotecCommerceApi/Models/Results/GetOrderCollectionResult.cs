/*
 * Pairs one page of orders with its paging data, the same shape as the invoice result.
 */
namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// A page of orders.
    /// </summary>
    public class GetOrderCollectionResult
    {
        public List<Order> Orders { get; set; }

        public Pagination Pagination { get; set; }
    }
}
