namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using Jalnotec.Commerce.API.Models.Parameters;

    /// <summary>
    /// Wraps the query parameters passed on when filtering invoices.
    /// </summary>
    public class InvoiceFilterParameter
    {
        public InvoiceQueryParameters InvoiceParameters;
    }
}
