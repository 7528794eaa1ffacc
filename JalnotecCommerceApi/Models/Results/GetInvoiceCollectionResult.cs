/*
 * Pairs one page of invoices with its paging data; both are plain settable properties.
 */
namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// A page of invoices.
    /// </summary>
    public class GetInvoiceCollectionResult
    {
        public List<Invoice> Invoices { get; set; }

        public Pagination Pagination { get; set; }
    }
}
