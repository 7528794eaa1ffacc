namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Invoices of the customer.
    /// </summary>
    public interface IInvoiceService
    {
        Task<GetInvoiceCollectionResult> GetInvoices(InvoiceQueryParameters parameters);

        /// <summary>An invoice with its lines.</summary>
        Task<Invoice> GetInvoice(string invoiceNumber);

        /// <summary>Asks the server to e-mail the invoice; true when it took the request.</summary>
        Task<bool> EmailInvoice(string invoiceNumber, string emailTo, string subject, string message);
    }
}
