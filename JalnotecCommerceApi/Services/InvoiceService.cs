/*
 * Builds invoice requests against /api/v1/invoices. GetInvoices turns the filled-in query
 * parameters into a query string through Add and reads the list with GetAsyncWithCachedResponse.
 * GetInvoice reads one invoice with its lines expanded. EmailInvoice posts a raw request and
 * reports only whether it succeeded. Empty invoice numbers return null or false without any
 * request.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Invoices over /api/v1/invoices.
    /// </summary>
    public class InvoiceService : ServiceBase, IInvoiceService
    {
        private const string InvoicesUrl = "/api/v1/invoices";

        public InvoiceService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<GetInvoiceCollectionResult> GetInvoices(InvoiceQueryParameters parameters)
        {
            var query = new List<string>();
            if (parameters != null)
            {
                Add(query, "page", parameters.Page?.ToString());
                Add(query, "pageSize", parameters.PageSize?.ToString());
                Add(query, "sort", parameters.Sort);
                Add(query, "invoiceNumber", parameters.InvoiceNumber);
                Add(query, "poNumber", parameters.PoNumber);
                Add(query, "orderNumber", parameters.OrderNumber);
                // A CustomerSequence of "-1" is left out of the query; any other non-empty value
                // is sent as customerSequence.
                if (parameters.CustomerSequence != "-1")
                {
                    Add(query, "customerSequence", parameters.CustomerSequence);
                }

                // The flag is sent only when true, so a false value leaves showOpenOnly out of the
                // URL altogether.
                if (parameters.ShowOpenOnly)
                {
                    Add(query, "showOpenOnly", "true");
                }

                // Dates use the invariant culture and a fixed yyyy-MM-dd pattern, so the device's
                // calendar or digit settings never change the text sent.
                Add(query, "fromDate", parameters.FromDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                Add(query, "toDate", parameters.ToDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }

            // With no parameters, or none with a value, the bare invoices URL is requested without
            // a trailing "?".
            return GetAsyncWithCachedResponse<GetInvoiceCollectionResult>(InvoicesUrl + (query.Count == 0 ? string.Empty : "?" + string.Join("&", query)));
        }

        public Task<Invoice> GetInvoice(string invoiceNumber)
        {
            if (string.IsNullOrEmpty(invoiceNumber))
            {
                return Task.FromResult<Invoice>(null);
            }

            // The invoice number is escaped as a single path segment, so a number containing "/"
            // or "?" cannot change the route.
            return GetAsyncWithCachedResponse<Invoice>($"{InvoicesUrl}/{Uri.EscapeDataString(invoiceNumber)}?expand=invoicelines");
        }

        public async Task<bool> EmailInvoice(string invoiceNumber, string emailTo, string subject, string message)
        {
            if (string.IsNullOrEmpty(invoiceNumber))
            {
                return false;
            }

            // The response is disposed when the block ends; true comes back only for a non-null
            // response with a success status code.
            using (var response = await PostAsyncRaw($"{InvoicesUrl}/{Uri.EscapeDataString(invoiceNumber)}/email", new { emailTo, subject, message }))
            {
                return response != null && response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Skips null or empty values and escapes the rest; for example, PO number A&amp;B becomes
        /// poNumber=A%26B.
        /// </summary>
        private static void Add(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                query.Add(name + "=" + Uri.EscapeDataString(value));
            }
        }
    }
}
