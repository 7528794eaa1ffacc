// Invoice area of the CommerceServer stand-in: each user's invoices with lines and worked-out
// totals, filtered, sorted and paged; "e-mail invoice" is recorded, not sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// seed/invoices.json.
    /// </summary>
    public class InvoiceSeed
    {
        public List<StoredInvoice> Invoices { get; set; }
    }

    /// <summary>
    /// An invoice, the user it belongs to and what has been paid on it.
    /// </summary>
    public class StoredInvoice
    {
        public string UserName { get; set; }

        public decimal AmountPaid { get; set; }

        public Invoice Invoice { get; set; }
    }

    /// <summary>
    /// A recorded "e-mail this invoice" request.
    /// </summary>
    public class InvoiceEmail
    {
        public string UserName { get; set; }

        public string InvoiceNumber { get; set; }

        public string EmailTo { get; set; }

        public string Subject { get; set; }

        public string Message { get; set; }

        public DateTimeOffset RequestedOn { get; set; }
    }

    /// <summary>
    /// Every user's invoices; totals and balances are worked out from the lines and charges.
    /// </summary>
    public class InvoiceStore
    {
        private readonly object sync = new object();

        public InvoiceStore(InvoiceSeed seed)
        {
            Invoices = seed?.Invoices ?? new List<StoredInvoice>();
            foreach (var stored in Invoices)
            {
                Total(stored);
            }
        }

        public List<StoredInvoice> Invoices { get; }

        /// <summary>E-mail requests, in the order they came.</summary>
        public List<InvoiceEmail> Emails { get; } = new List<InvoiceEmail>();

        public List<Invoice> ForUser(string userName)
        {
            return Invoices.Where(o => o.UserName == userName).Select(o => o.Invoice).ToList();
        }

        public Invoice Find(string userName, string invoiceNumber)
        {
            return Invoices.FirstOrDefault(o => o.UserName == userName && string.Equals(o.Invoice.InvoiceNumber, invoiceNumber, StringComparison.OrdinalIgnoreCase))?.Invoice;
        }

        public void RecordEmail(InvoiceEmail email)
        {
            lock (sync)
            {
                Emails.Add(email);
            }
        }

        private static void Total(StoredInvoice stored)
        {
            var invoice = stored.Invoice;
            invoice.Id = invoice.Id ?? Guid.NewGuid().ToString();
            invoice.InvoiceLines = invoice.InvoiceLines ?? new List<InvoiceLine>();
            foreach (var line in invoice.InvoiceLines)
            {
                line.Id = line.Id ?? Guid.NewGuid().ToString();
                line.UnitNetPrice = line.UnitPrice - line.DiscountAmount;
                line.DiscountPercent = line.UnitPrice > 0 && line.DiscountAmount > 0 ? Math.Round(line.DiscountAmount / line.UnitPrice * 100, 2) : (decimal?)null;
                line.TotalNetPrice = MoneyDisplay.Round(line.UnitNetPrice * line.QtyInvoiced);
                line.UnitPriceDisplay = MoneyDisplay.Format(line.UnitPrice);
                line.UnitNetPriceDisplay = MoneyDisplay.Format(line.UnitNetPrice);
                line.TotalNetPriceDisplay = MoneyDisplay.Format(line.TotalNetPrice);
                line.Properties = line.Properties ?? new Dictionary<string, string>();
            }

            invoice.ProductTotal = invoice.InvoiceLines.Sum(o => o.TotalNetPrice);
            invoice.InvoiceTotal = invoice.ProductTotal - invoice.DiscountAmount + invoice.ShippingAndHandling + invoice.OtherCharges + invoice.TaxAmount;
            invoice.CurrentBalance = Math.Max(0, invoice.InvoiceTotal - stored.AmountPaid);
            invoice.IsOpen = invoice.CurrentBalance > 0;
            invoice.Status = invoice.IsOpen ? "Open" : "Paid";
            invoice.CurrencySymbol = MoneyDisplay.Symbol;
            invoice.ProductTotalDisplay = MoneyDisplay.Format(invoice.ProductTotal);
            invoice.DiscountAmountDisplay = MoneyDisplay.Format(invoice.DiscountAmount);
            invoice.ShippingAndHandlingDisplay = MoneyDisplay.Format(invoice.ShippingAndHandling);
            invoice.OtherChargesDisplay = MoneyDisplay.Format(invoice.OtherCharges);
            invoice.TaxAmountDisplay = MoneyDisplay.Format(invoice.TaxAmount);
            invoice.InvoiceTotalDisplay = MoneyDisplay.Format(invoice.InvoiceTotal);
            invoice.CurrentBalanceDisplay = MoneyDisplay.Format(invoice.CurrentBalance);
            invoice.Properties = invoice.Properties ?? new Dictionary<string, string>();
        }
    }

    public static class InvoiceEndpoints
    {
        private const int DefaultPageSize = 16;

        private class EmailRequest
        {
            public string EmailTo { get; set; }

            public string Subject { get; set; }

            public string Message { get; set; }
        }

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new InvoiceStore(Json.Load<InvoiceSeed>(seedDirectory, "invoices.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/invoices", (HttpContext context, InvoiceStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var query = context.Request.Query;
                IEnumerable<Invoice> invoices = store.ForUser(userName);
                invoices = Filter(invoices, query["invoiceNumber"], o => o.InvoiceNumber);
                invoices = Filter(invoices, query["poNumber"], o => o.CustomerPO);
                invoices = Filter(invoices, query["orderNumber"], o => o.OrderNumber);

                var customerSequence = query["customerSequence"].ToString();
                if (customerSequence.Length > 0 && customerSequence != "-1")
                {
                    invoices = invoices.Where(o => o.CustomerSequence == customerSequence);
                }

                if (string.Equals(query["showOpenOnly"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    invoices = invoices.Where(o => o.IsOpen);
                }

                if (DateTime.TryParse(query["fromDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var fromDate))
                {
                    invoices = invoices.Where(o => o.InvoiceDate.Date >= fromDate.Date);
                }

                if (DateTime.TryParse(query["toDate"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var toDate))
                {
                    invoices = invoices.Where(o => o.InvoiceDate.Date <= toDate.Date);
                }

                var sorted = ListQuery.Sort(invoices, query["sort"], InvoiceKey, "InvoiceDate DESC,InvoiceNumber DESC");
                var page = ListQuery.Page(sorted, query, DefaultPageSize, out var pagination);
                return Json.Ok(new GetInvoiceCollectionResult
                {
                    Invoices = page.Select(o =>
                    {
                        var copy = (Invoice)o.Clone();
                        copy.InvoiceLines = null;
                        return copy;
                    }).ToList(),
                    Pagination = pagination
                });
            });

            app.MapGet("/api/v1/invoices/{invoiceNumber}", (HttpContext context, string invoiceNumber, InvoiceStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var invoice = store.Find(userName, invoiceNumber);
                if (invoice == null)
                {
                    return Results.NotFound("Invoice not found.");
                }

                var copy = (Invoice)invoice.Clone();
                if (!context.Request.Query["expand"].ToString().ToLowerInvariant().Contains("invoicelines"))
                {
                    copy.InvoiceLines = null;
                }

                return Json.Ok(copy);
            });

            app.MapPost("/api/v1/invoices/{invoiceNumber}/email", async (HttpContext context, string invoiceNumber, InvoiceStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var invoice = store.Find(userName, invoiceNumber);
                if (invoice == null)
                {
                    return Results.NotFound("Invoice not found.");
                }

                var request = await Json.Read<EmailRequest>(context.Request);
                var emailTo = request?.EmailTo?.Trim();
                if (string.IsNullOrEmpty(emailTo) || !emailTo.Split(',', ';').All(o => IsEmail(o.Trim())))
                {
                    return Results.BadRequest("Enter a valid e-mail address.");
                }

                store.RecordEmail(new InvoiceEmail
                {
                    UserName = userName,
                    InvoiceNumber = invoice.InvoiceNumber,
                    EmailTo = emailTo,
                    Subject = string.IsNullOrWhiteSpace(request.Subject) ? "Invoice " + invoice.InvoiceNumber : request.Subject,
                    Message = request.Message,
                    RequestedOn = DateTimeOffset.Now
                });
                return Results.Ok();
            });
        }

        private static IEnumerable<Invoice> Filter(IEnumerable<Invoice> invoices, string value, Func<Invoice, string> field)
        {
            value = value?.Trim();
            return string.IsNullOrEmpty(value) ? invoices : invoices.Where(o => (field(o) ?? string.Empty).IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool IsEmail(string text)
        {
            var at = text.IndexOf('@');
            return at > 0 && at < text.Length - 1 && text.IndexOf('.', at) > at + 1 && !text.Contains(' ');
        }

        private static Func<Invoice, object> InvoiceKey(string key)
        {
            switch (key.ToLowerInvariant())
            {
                case "invoicedate":
                    return o => o.InvoiceDate;
                case "invoicenumber":
                    return o => o.InvoiceNumber;
                case "duedate":
                    return o => o.DueDate;
                case "stcompanyname":
                    return o => o.STCompanyName;
                case "customerpo":
                    return o => o.CustomerPO;
                case "terms":
                    return o => o.Terms;
                case "invoicetotal":
                    return o => o.InvoiceTotal;
                case "currentbalance":
                    return o => o.CurrentBalance;
                default:
                    return null;
            }
        }
    }
}
