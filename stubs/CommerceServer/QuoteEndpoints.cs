// Quote area of the CommerceServer stand-in: quotes asked for from the cart, priced and sent by a
// sales rep, answered by the buyer; job quotes that orders are generated from; quote messages.
// A sent sales quote and each generated job order are handed to the cart area as carts, so the
// app's checkout (accept-quote mode) submits them into orders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    /// <summary>
    /// seed/quotes.json: the calculation methods a sales rep may price by, and the quotes (dates
    /// given in days before or after the server starts).
    /// </summary>
    public class QuoteSeed
    {
        public int NextQuoteNumber { get; set; } = 1001;

        public List<CalculationMethod> CalculationMethods { get; set; } = new List<CalculationMethod>();

        public List<QuoteRecord> Quotes { get; set; } = new List<QuoteRecord>();
    }

    /// <summary>A quote as the server keeps it.</summary>
    public class QuoteRecord
    {
        public string Id { get; set; }

        public string QuoteNumber { get; set; }

        /// <summary>"Quote" or "Job".</summary>
        public string Type { get; set; } = "Quote";

        public string JobName { get; set; }

        public string Status { get; set; }

        /// <summary>The user the quote is for.</summary>
        public string Owner { get; set; }

        public string InitiatedBy { get; set; }

        public string Notes { get; set; }

        public DateTimeOffset OrderDate { get; set; }

        public DateTimeOffset? ExpirationDate { get; set; }

        public int? OrderDaysAgo { get; set; }

        public int? ExpiresInDays { get; set; }

        public BillTo BillTo { get; set; }

        public ShipTo ShipTo { get; set; }

        public List<QuoteLineRecord> Lines { get; set; } = new List<QuoteLineRecord>();

        public List<QuoteMessage> Messages { get; set; } = new List<QuoteMessage>();

        /// <summary>Carts handed to checkout (a sent sales quote, job orders) not yet seen submitted.</summary>
        public List<QuoteCartRecord> Carts { get; set; } = new List<QuoteCartRecord>();

        /// <summary>Checked out into an order (a sales quote).</summary>
        public bool IsOrdered { get; set; }

        public bool IsJob => string.Equals(Type, "Job", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A line of a quote; the seed may name the product by ERP number.</summary>
    public class QuoteLineRecord
    {
        public string Id { get; set; }

        public Guid ProductId { get; set; }

        public string ErpNumber { get; set; }

        public decimal QtyOrdered { get; set; }

        public string UnitOfMeasure { get; set; }

        public string Notes { get; set; }

        /// <summary>Job quotes: what orders have used of QtyOrdered.</summary>
        public decimal QtySold { get; set; }

        public List<QuoteLinePriceBreak> PriceBreaks { get; set; }
    }

    /// <summary>A cart handed to checkout for a quote, and the quantity of each line in it.</summary>
    public class QuoteCartRecord
    {
        public string CartId { get; set; }

        public Dictionary<string, decimal> Quantities { get; set; } = new Dictionary<string, decimal>();
    }

    /// <summary>Body of POST /api/v1/quotes/{id}/quoteall.</summary>
    public class QuoteAllBody
    {
        public string CalculationMethod { get; set; }

        public decimal Percent { get; set; }
    }

    /// <summary>
    /// Every quote and the rules of its life: the buyer asks (Submitted), the sales rep prices the
    /// lines (Pending) and sends it (AwaitingApproval, or Proposed for the rep's own quote), the
    /// buyer declines it, checks a sales quote out, or accepts a job quote (JobAccepted) and then
    /// generates orders from it.
    /// </summary>
    public class QuoteStore
    {
        /// <summary>The stand-in's cost of a product: this share of its list price.</summary>
        private const decimal CostShareOfList = 0.6m;

        /// <summary>The lowest price a rep may quote: cost plus this share.</summary>
        private const decimal MinimumMarkup = 0.05m;

        private static readonly string[] EditableStatuses = { "Submitted", "Draft", "Requested", "Pending", "Approved" };
        private static readonly string[] SentStatuses = { "AwaitingApproval", "Proposed" };

        private readonly object gate = new object();
        private readonly ProductLookup products;
        private readonly UserLookup users;
        private readonly IServiceProvider services;
        private int nextQuoteNumber;

        public QuoteStore(QuoteSeed seed, ProductLookup products, UserLookup users, IServiceProvider services)
        {
            this.products = products;
            this.users = users;
            this.services = services;
            seed = seed ?? new QuoteSeed();
            nextQuoteNumber = seed.NextQuoteNumber;
            CalculationMethods = seed.CalculationMethods ?? new List<CalculationMethod>();
            Quotes = seed.Quotes ?? new List<QuoteRecord>();
            var today = DateTimeOffset.Now;
            foreach (var quote in Quotes)
            {
                quote.Id = quote.Id ?? Guid.NewGuid().ToString();
                if (quote.OrderDaysAgo.HasValue)
                {
                    quote.OrderDate = today.AddDays(-quote.OrderDaysAgo.Value);
                }

                if (quote.ExpiresInDays.HasValue)
                {
                    quote.ExpirationDate = today.Date.AddDays(quote.ExpiresInDays.Value);
                }

                quote.BillTo = quote.BillTo ?? users.BillTo(quote.Owner);
                quote.ShipTo = quote.ShipTo ?? users.ShipTo(quote.Owner);
                foreach (var line in quote.Lines)
                {
                    line.Id = line.Id ?? Guid.NewGuid().ToString();
                    if (line.ProductId == Guid.Empty && !string.IsNullOrEmpty(line.ErpNumber))
                    {
                        line.ProductId = products.FindByNumber(line.ErpNumber)?.Id ?? Guid.Empty;
                    }

                    NormalizeBreaks(line.PriceBreaks);
                }

                if (!quote.IsJob && SentStatuses.Contains(quote.Status))
                {
                    HandToCheckout(quote, quote.Lines.ToDictionary(o => o.Id, o => o.QtyOrdered), quote.Id);
                }
            }
        }

        public List<CalculationMethod> CalculationMethods { get; }

        public List<QuoteRecord> Quotes { get; }

        /// <summary>The quotes the user may see in the quote list, filtered, newest first.</summary>
        public List<QuoteDto> GetQuotes(string userName, IQueryCollection query)
        {
            lock (gate)
            {
                var quoteNumber = query["quoteNumber"].ToString();
                var customerId = query["customerId"].ToString();
                var userId = query["userId"].ToString();
                var salesRepNumber = query["salesRepNumber"].ToString();
                var statuses = Split(query["statuses"].ToString());
                var types = Split(query["types"].ToString());
                var fromDate = Date(query["fromDate"].ToString());
                var toDate = Date(query["toDate"].ToString());
                var expireFromDate = Date(query["expireFromDate"].ToString());
                var expireToDate = Date(query["expireToDate"].ToString());
                return Visible(userName)
                    .Where(o => !o.IsOrdered && o.Status != "JobAccepted")
                    .Where(o => string.IsNullOrEmpty(quoteNumber) || (o.QuoteNumber ?? string.Empty).IndexOf(quoteNumber, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Where(o => string.IsNullOrEmpty(customerId) || string.Equals(o.BillTo?.CustomerNumber, customerId, StringComparison.OrdinalIgnoreCase))
                    .Where(o => string.IsNullOrEmpty(userId) || string.Equals(o.Owner, userId, StringComparison.OrdinalIgnoreCase))
                    .Where(o => string.IsNullOrEmpty(salesRepNumber) || string.Equals(users.SalespersonNumber(o.Owner), salesRepNumber, StringComparison.OrdinalIgnoreCase))
                    .Where(o => statuses.Count == 0 || statuses.Contains(o.Status, StringComparer.OrdinalIgnoreCase))
                    .Where(o => types.Count == 0 || types.Contains(o.Type, StringComparer.OrdinalIgnoreCase))
                    .Where(o => !fromDate.HasValue || o.OrderDate.Date >= fromDate.Value.Date)
                    .Where(o => !toDate.HasValue || o.OrderDate.Date <= toDate.Value.Date)
                    .Where(o => !expireFromDate.HasValue || (o.ExpirationDate.HasValue && o.ExpirationDate.Value.Date >= expireFromDate.Value.Date))
                    .Where(o => !expireToDate.HasValue || (o.ExpirationDate.HasValue && o.ExpirationDate.Value.Date <= expireToDate.Value.Date))
                    .OrderByDescending(o => o.OrderDate)
                    .Select(o => ToQuote(o, userName, false))
                    .ToList();
            }
        }

        public QuoteDto GetQuote(string userName, string id)
        {
            lock (gate)
            {
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
                return quote == null ? null : ToQuote(quote, userName, true);
            }
        }

        /// <summary>
        /// Turns the user's current cart into a quote (a sales rep names the user it is for); the
        /// user gets a new empty cart. Null and a message when refused.
        /// </summary>
        public QuoteDto RequestQuote(string userName, SalesRepRequesteAQuoteParameters parameters, out string error)
        {
            error = null;
            if (parameters == null || !string.Equals(parameters.QuoteId, "current", StringComparison.OrdinalIgnoreCase))
            {
                error = "Only the current cart can be sent for a quote.";
                return null;
            }

            if (parameters.IsJobQuote && string.IsNullOrWhiteSpace(parameters.JobName))
            {
                error = "A job quote needs a job name.";
                return null;
            }

            var isSalesPerson = users.IsSalesPerson(userName);
            var owner = userName;
            if (isSalesPerson)
            {
                owner = parameters.UserId;
                if (string.IsNullOrEmpty(owner) || !users.Buyers(userName).Contains(owner))
                {
                    error = "Select the user the quote is for.";
                    return null;
                }
            }

            var carts = services.GetRequiredService<CartStore>();
            var cart = carts.TakeCurrentCart(userName);
            if (cart?.CartLines == null || cart.CartLines.Count == 0)
            {
                error = "The cart is empty.";
                return null;
            }

            lock (gate)
            {
                var quote = new QuoteRecord
                {
                    Id = Guid.NewGuid().ToString(),
                    QuoteNumber = "Q" + nextQuoteNumber++.ToString(CultureInfo.InvariantCulture),
                    Type = parameters.IsJobQuote ? "Job" : "Quote",
                    JobName = parameters.IsJobQuote ? parameters.JobName.Trim() : null,
                    Status = isSalesPerson ? "Draft" : "Submitted",
                    Owner = owner,
                    InitiatedBy = userName,
                    Notes = parameters.Note,
                    OrderDate = DateTimeOffset.Now,
                    BillTo = isSalesPerson ? users.BillTo(owner) : cart.BillTo ?? users.BillTo(owner),
                    ShipTo = isSalesPerson ? users.ShipTo(owner) : cart.ShipTo ?? users.ShipTo(owner),
                    Lines = cart.CartLines.Where(o => o.ProductId.HasValue).Select(o => new QuoteLineRecord
                    {
                        Id = Guid.NewGuid().ToString(),
                        ProductId = o.ProductId.Value,
                        QtyOrdered = o.QtyOrdered,
                        UnitOfMeasure = o.UnitOfMeasure,
                        Notes = o.Notes
                    }).ToList()
                };
                if (!string.IsNullOrWhiteSpace(parameters.Note))
                {
                    quote.Messages.Add(NewMessage(userName, parameters.Note.Trim()));
                }

                Quotes.Add(quote);
                return ToQuote(quote, userName, true);
            }
        }

        /// <summary>
        /// The status changes a quote allows: the rep sends it (AwaitingApproval) once every line
        /// is priced and it has an expiration date; the buyer declines a sent quote (Declined) or
        /// accepts a sent job quote (JobAccepted); the rep may move the expiration date while it
        /// is editable. Null and a message when refused.
        /// </summary>
        public QuoteDto UpdateQuote(string userName, string id, QuoteDto body, out string error)
        {
            lock (gate)
            {
                error = null;
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
                if (quote == null || body == null)
                {
                    error = "Quote not found.";
                    return null;
                }

                var isSalesPerson = users.IsSalesPerson(userName);
                var status = string.IsNullOrEmpty(body.Status) ? quote.Status : body.Status;
                if (string.Equals(status, quote.Status, StringComparison.OrdinalIgnoreCase))
                {
                    if (!isSalesPerson || !EditableStatuses.Contains(quote.Status))
                    {
                        error = "This quote can no longer be changed.";
                        return null;
                    }

                    quote.ExpirationDate = body.ExpirationDate ?? quote.ExpirationDate;
                    quote.Notes = body.Notes ?? quote.Notes;
                    return ToQuote(quote, userName, true);
                }

                switch (status)
                {
                    case "AwaitingApproval":
                    case "Proposed":
                        if (!isSalesPerson || !EditableStatuses.Contains(quote.Status))
                        {
                            error = "Only a sales rep can send this quote.";
                            return null;
                        }

                        if (!body.ExpirationDate.HasValue && !quote.ExpirationDate.HasValue)
                        {
                            error = "An expiration date is required.";
                            return null;
                        }

                        if (quote.Lines.Count == 0 || quote.Lines.Any(o => o.PriceBreaks == null || o.PriceBreaks.Count == 0))
                        {
                            error = "Every line must be quoted before the quote is sent.";
                            return null;
                        }

                        quote.ExpirationDate = body.ExpirationDate ?? quote.ExpirationDate;
                        quote.Status = users.IsSalesPerson(quote.InitiatedBy) ? "Proposed" : "AwaitingApproval";
                        if (!quote.IsJob)
                        {
                            HandToCheckout(quote, quote.Lines.ToDictionary(o => o.Id, o => o.QtyOrdered), quote.Id);
                        }

                        break;
                    case "Declined":
                    case "JobAccepted":
                        if (quote.Owner != userName || !SentStatuses.Contains(quote.Status))
                        {
                            error = "Only the buyer can answer a quote sent to them.";
                            return null;
                        }

                        if (status == "JobAccepted" && !quote.IsJob)
                        {
                            error = "A sales quote is accepted by checking it out.";
                            return null;
                        }

                        if (quote.ExpirationDate.HasValue && quote.ExpirationDate.Value.Date < DateTime.Today)
                        {
                            error = "This quote has expired.";
                            return null;
                        }

                        quote.Status = status;
                        break;
                    default:
                        error = $"A quote cannot be moved to {status}.";
                        return null;
                }

                return ToQuote(quote, userName, true);
            }
        }

        /// <summary>Prices every line by a percent with a calculation method (sales rep).</summary>
        public QuoteDto QuoteAll(string userName, string id, QuoteAllBody body, out string error)
        {
            lock (gate)
            {
                error = null;
                var quote = EditableByRep(userName, id, out error);
                if (quote == null)
                {
                    return null;
                }

                var method = CalculationMethods.FirstOrDefault(o => string.Equals(o.Value, body?.CalculationMethod, StringComparison.OrdinalIgnoreCase));
                if (method == null)
                {
                    error = "Choose how to calculate the prices.";
                    return null;
                }

                if (decimal.TryParse(method.MaximumDiscount, NumberStyles.Number, CultureInfo.InvariantCulture, out var maximum) && maximum > 0 && body.Percent > maximum)
                {
                    error = $"The percent cannot be more than {maximum.ToString(CultureInfo.InvariantCulture)}.";
                    return null;
                }

                if (decimal.TryParse(method.MinimumMargin, NumberStyles.Number, CultureInfo.InvariantCulture, out var minimum) && minimum > 0 && body.Percent < minimum)
                {
                    error = $"The percent cannot be less than {minimum.ToString(CultureInfo.InvariantCulture)}.";
                    return null;
                }

                if (body.Percent < 0)
                {
                    error = "The percent cannot be negative.";
                    return null;
                }

                foreach (var line in quote.Lines)
                {
                    var product = products.Find(line.ProductId);
                    var listPrice = products.Price(product, 1, line.UnitOfMeasure)?.UnitListPrice ?? 0;
                    var cost = Math.Round(listPrice * CostShareOfList, 2);
                    var price = string.Equals(method.Value, "Markup", StringComparison.OrdinalIgnoreCase)
                        ? cost * (1 + body.Percent / 100)
                        : listPrice * (1 - body.Percent / 100);
                    price = Math.Round(price, 2);
                    line.PriceBreaks = new List<QuoteLinePriceBreak>
                    {
                        new QuoteLinePriceBreak { StartQty = 1, EndQty = 0, Price = price, CalculationMethod = method.Value, Percent = body.Percent }
                    };
                    NormalizeBreaks(line.PriceBreaks);
                }

                MarkPriced(quote);
                return ToQuote(quote, userName, true);
            }
        }

        /// <summary>Deletes a quote not yet sent to the buyer (its rep, or the buyer who asked for it).</summary>
        public bool Delete(string userName, string id)
        {
            lock (gate)
            {
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
                if (quote == null || !EditableStatuses.Contains(quote.Status) || !(users.IsSalesPerson(userName) || quote.InitiatedBy == userName))
                {
                    return false;
                }

                return Quotes.Remove(quote);
            }
        }

        public QuoteLine GetLine(string userName, string id, string lineId)
        {
            lock (gate)
            {
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
                var line = quote?.Lines.FirstOrDefault(o => o.Id == lineId);
                return line == null ? null : ToLine(quote, line, userName);
            }
        }

        /// <summary>
        /// Saves a line: notes (while the quote is not sent), and for the rep the quantity and the
        /// price breaks (each at least the minimum price; the first from 1). Null and a message when refused.
        /// </summary>
        public QuoteLine UpdateLine(string userName, string id, string lineId, QuoteLine body, out string error)
        {
            lock (gate)
            {
                error = null;
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
                var line = quote?.Lines.FirstOrDefault(o => o.Id == lineId);
                if (line == null || body == null)
                {
                    error = "Quote line not found.";
                    return null;
                }

                if (!EditableStatuses.Contains(quote.Status))
                {
                    error = "This quote can no longer be changed.";
                    return null;
                }

                var isSalesPerson = users.IsSalesPerson(userName);
                if (isSalesPerson && body.QtyOrdered > 0)
                {
                    line.QtyOrdered = body.QtyOrdered;
                }

                var breaks = body.PricingRfq?.PriceBreaks;
                if (isSalesPerson && breaks != null)
                {
                    var product = products.Find(line.ProductId);
                    var listPrice = products.Price(product, 1, line.UnitOfMeasure)?.UnitListPrice ?? 0;
                    var minimum = MinimumPrice(listPrice);
                    var sorted = breaks.Where(o => o != null).OrderBy(o => o.StartQty ?? 0).ToList();
                    if (sorted.Count > 0 && (sorted[0].StartQty ?? 0) != 1)
                    {
                        error = "The first price break must start at a quantity of 1.";
                        return null;
                    }

                    if (sorted.Select(o => o.StartQty).Distinct().Count() != sorted.Count)
                    {
                        error = "Two price breaks start at the same quantity.";
                        return null;
                    }

                    if (sorted.Any(o => !o.Price.HasValue || o.Price.Value <= 0 || o.Price.Value < minimum))
                    {
                        error = $"Every price must be above zero and at least the minimum price of {products.Money(minimum)}.";
                        return null;
                    }

                    NormalizeBreaks(sorted);
                    line.PriceBreaks = sorted.Count == 0 ? null : sorted;
                    MarkPriced(quote);
                }

                line.Notes = body.Notes;
                return ToLine(quote, line, userName);
            }
        }

        /// <summary>Users a sales rep may make quotes for.</summary>
        public List<CatalogTypeDto> GetUsers(string salesRep)
        {
            return users.Buyers(salesRep).Select(o => new CatalogTypeDto
            {
                Id = o,
                Name = users.DisplayName(o),
                Description = users.BillTo(o)?.CustomerName
            }).ToList();
        }

        public List<CatalogTypeDto> GetSalesReps()
        {
            return users.SalesReps().Select(o => new CatalogTypeDto
            {
                Id = users.SalespersonNumber(o) ?? o,
                Name = users.DisplayName(o),
                Description = o
            }).ToList();
        }

        /// <summary>The user's active job quotes.</summary>
        public List<JobQuoteDto> GetJobQuotes(string userName)
        {
            lock (gate)
            {
                return Visible(userName)
                    .Where(o => o.IsJob && o.Status == "JobAccepted")
                    .OrderByDescending(o => o.OrderDate)
                    .Select(o => ToJobQuote(o, userName))
                    .ToList();
            }
        }

        public JobQuoteDto GetJobQuote(string userName, string id)
        {
            lock (gate)
            {
                var quote = Visible(userName).FirstOrDefault(o => o.Id == id && o.IsJob && o.Status == "JobAccepted");
                return quote == null ? null : ToJobQuote(quote, userName);
            }
        }

        /// <summary>
        /// Makes the cart to check out for an order from an active job quote: each line from 1 up
        /// to what remains of it. The answer is that cart as a job quote (its Id is the cart's).
        /// Null and a message when refused.
        /// </summary>
        public JobQuoteDto GenerateOrder(string userName, string id, JobQuoteUpdateParameter body, out string error)
        {
            lock (gate)
            {
                error = null;
                SeeCheckouts();
                var quote = Quotes.FirstOrDefault(o => o.Id == id && o.Owner == userName && o.IsJob && o.Status == "JobAccepted");
                if (quote == null)
                {
                    error = "Job quote not found.";
                    return null;
                }

                if (!quote.ExpirationDate.HasValue || quote.ExpirationDate.Value.Date < DateTime.Today)
                {
                    error = "This job quote has expired.";
                    return null;
                }

                var wanted = new Dictionary<string, decimal>();
                foreach (var update in body?.JobQuoteLineCollection ?? new List<JobQuoteLineUpdate>())
                {
                    var line = quote.Lines.FirstOrDefault(o => o.Id == update?.Id);
                    if (line == null)
                    {
                        error = "Job quote line not found.";
                        return null;
                    }

                    if (update.QtyOrdered <= 0 || update.QtyOrdered > line.QtyOrdered - line.QtySold)
                    {
                        error = $"The order quantity of {products.Find(line.ProductId)?.ERPNumber} must be from 1 to {(line.QtyOrdered - line.QtySold).ToString("0.##", CultureInfo.InvariantCulture)}.";
                        return null;
                    }

                    wanted[line.Id] = update.QtyOrdered;
                }

                if (wanted.Count == 0)
                {
                    error = "There is nothing to order.";
                    return null;
                }

                var cartId = Guid.NewGuid().ToString();
                HandToCheckout(quote, wanted, cartId);
                var result = ToJobQuote(quote, userName);
                result.Id = cartId;
                result.JobQuoteLineCollection = result.JobQuoteLineCollection.Where(o => wanted.ContainsKey(o.Id)).ToList();
                foreach (var line in result.JobQuoteLineCollection)
                {
                    line.QtyOrdered = wanted[line.Id];
                    line.Pricing = QuotedPrice(quote, quote.Lines.First(o => o.Id == line.Id), line.QtyOrdered);
                }

                Total(result, result.JobQuoteLineCollection.Cast<QuoteLine>().ToList());
                return result;
            }
        }

        /// <summary>Adds a message to a quote the user sees; null when the quote is not theirs or the message empty.</summary>
        public MessageDto AddMessage(string userName, MessageDto message)
        {
            lock (gate)
            {
                var quote = Visible(userName).FirstOrDefault(o => o.Id == message?.CustomerOrderId);
                if (quote == null || string.IsNullOrWhiteSpace(message.Message))
                {
                    return null;
                }

                var added = NewMessage(userName, message.Message.Trim());
                quote.Messages.Add(added);
                message.Id = added.Id;
                message.CreatedDate = added.CreatedDate;
                return message;
            }
        }

        /// <summary>
        /// Buyers see their own quotes (a rep's draft only once sent); a sales rep sees the quotes
        /// of the buyers they look after and those they made.
        /// </summary>
        private IEnumerable<QuoteRecord> Visible(string userName)
        {
            SeeCheckouts();
            if (users.IsSalesPerson(userName))
            {
                var number = users.SalespersonNumber(userName);
                return Quotes.Where(o => o.InitiatedBy == userName || (!string.IsNullOrEmpty(number) && users.SalespersonNumber(o.Owner) == number));
            }

            return Quotes.Where(o => o.Owner == userName && (o.InitiatedBy == userName || SentStatuses.Contains(o.Status) || o.Status == "Declined" || o.Status == "JobAccepted"));
        }

        private QuoteRecord EditableByRep(string userName, string id, out string error)
        {
            error = null;
            var quote = Visible(userName).FirstOrDefault(o => o.Id == id);
            if (quote == null)
            {
                error = "Quote not found.";
                return null;
            }

            if (!users.IsSalesPerson(userName) || !EditableStatuses.Contains(quote.Status))
            {
                error = "Only a sales rep can price this quote.";
                return null;
            }

            return quote;
        }

        private static void MarkPriced(QuoteRecord quote)
        {
            if (quote.Status == "Submitted" || quote.Status == "Draft" || quote.Status == "Requested")
            {
                quote.Status = "Pending";
            }
        }

        /// <summary>Gives the cart area a cart of the quote's lines at the quoted prices, for checkout.</summary>
        private void HandToCheckout(QuoteRecord quote, Dictionary<string, decimal> quantities, string cartId)
        {
            var lines = quote.Lines.Where(o => quantities.ContainsKey(o.Id)).Select(o =>
            {
                var line = ToLine(quote, o, quote.Owner);
                line.QtyOrdered = quantities[o.Id];
                line.Pricing = QuotedPrice(quote, o, line.QtyOrdered);
                line.Status = "Cart";
                return (CartLine)line;
            }).ToList();
            var cart = new Cart
            {
                Id = cartId,
                Status = "Cart",
                OrderDate = DateTimeOffset.Now,
                Notes = quote.Notes,
                BillTo = quote.BillTo,
                ShipTo = quote.ShipTo,
                CartLines = lines,
                CanCheckOut = true
            };
            Total(cart, lines);
            services.GetRequiredService<CartStore>().PutCart(quote.Owner, cart);
            quote.Carts.Add(new QuoteCartRecord { CartId = cartId, Quantities = quantities });
        }

        /// <summary>
        /// Carts handed to checkout that were submitted since: a sales quote is then ordered, and a
        /// job quote's lines count the quantities as sold.
        /// </summary>
        private void SeeCheckouts()
        {
            var carts = services.GetRequiredService<CartStore>();
            foreach (var quote in Quotes.Where(o => o.Carts.Count > 0))
            {
                foreach (var handed in quote.Carts.ToList())
                {
                    var cart = carts.FindCart(handed.CartId);
                    if (cart == null || cart.Status == "Cart")
                    {
                        continue;
                    }

                    quote.Carts.Remove(handed);
                    if (!quote.IsJob)
                    {
                        quote.IsOrdered = true;
                        continue;
                    }

                    foreach (var line in quote.Lines.Where(o => handed.Quantities.ContainsKey(o.Id)))
                    {
                        line.QtySold += handed.Quantities[line.Id];
                    }
                }
            }
        }

        private QuoteDto ToQuote(QuoteRecord quote, string userName, bool withDetails)
        {
            var result = new QuoteDto();
            Fill(result, quote, userName, withDetails);
            return result;
        }

        private JobQuoteDto ToJobQuote(QuoteRecord quote, string userName)
        {
            var result = new JobQuoteDto();
            Fill(result, quote, userName, true);
            result.StatusDisplay = "Active";
            result.JobQuoteLineCollection = quote.Lines.Select(o =>
            {
                var line = new JobQuoteLine();
                FillLine(line, quote, o, userName);
                line.QtySold = o.QtySold;
                return line;
            }).ToList();
            return result;
        }

        private void Fill(QuoteDto result, QuoteRecord quote, string userName, bool withDetails)
        {
            var isSalesPerson = users.IsSalesPerson(userName);
            var lines = quote.Lines.Select(o => ToLine(quote, o, userName)).ToList();
            result.Id = quote.Id;
            result.QuoteNumber = quote.QuoteNumber;
            result.OrderNumber = quote.QuoteNumber;
            result.Type = quote.IsJob ? "Job" : "Quote";
            result.TypeDisplay = quote.IsJob ? "Job Quote" : "Sales Quote";
            result.IsJobQuote = quote.IsJob;
            result.JobName = quote.JobName;
            result.Status = quote.Status;
            result.StatusDisplay = StatusDisplay(quote.Status);
            result.IsEditable = isSalesPerson && EditableStatuses.Contains(quote.Status);
            result.OrderDate = quote.OrderDate;
            result.ExpirationDate = quote.ExpirationDate;
            result.Notes = quote.Notes;
            result.BillTo = quote.BillTo;
            result.ShipTo = quote.ShipTo;
            result.CustomerNumber = quote.BillTo?.CustomerNumber;
            result.CustomerName = quote.BillTo?.CustomerName ?? quote.BillTo?.CompanyName;
            result.ShipToFullAddress = FullAddress(quote.ShipTo);
            result.UserName = quote.Owner;
            result.InitiatedByUserName = quote.InitiatedBy;
            result.SalespersonNumber = users.SalespersonNumber(quote.Owner);
            result.SalespersonName = users.SalespersonName(quote.Owner);
            result.CurrencySymbol = products.CurrencySymbol;
            result.LineCount = lines.Count;
            result.CanCheckOut = !quote.IsJob && SentStatuses.Contains(quote.Status) && quote.Owner == userName;
            if (withDetails)
            {
                result.QuoteLineCollection = lines;
                result.CartLines = lines.Cast<CartLine>().ToList();
                result.MessageCollection = quote.Messages.OrderBy(o => o.CreatedDate).ToList();
                result.CalculationMethods = isSalesPerson ? CalculationMethods : new List<CalculationMethod>();
            }

            Total(result, lines);
        }

        private QuoteLine ToLine(QuoteRecord quote, QuoteLineRecord line, string userName)
        {
            var result = new QuoteLine();
            FillLine(result, quote, line, userName);
            return result;
        }

        private void FillLine(QuoteLine result, QuoteRecord quote, QuoteLineRecord line, string userName)
        {
            var product = products.Find(line.ProductId);
            var catalogPrice = products.Price(product, line.QtyOrdered, line.UnitOfMeasure);
            var listPrice = products.Price(product, 1, line.UnitOfMeasure);
            result.Id = line.Id;
            result.ProductId = line.ProductId;
            result.QtyOrdered = line.QtyOrdered;
            result.UnitOfMeasure = line.UnitOfMeasure;
            result.Notes = line.Notes;
            result.Status = quote.Status;
            result.IsActive = product != null;
            if (product != null)
            {
                products.Describe(result, product);
            }

            result.Pricing = line.PriceBreaks != null && line.PriceBreaks.Count > 0 ? QuotedPrice(quote, line, line.QtyOrdered) : catalogPrice;
            var unitList = listPrice?.UnitListPrice ?? 0;
            var cost = Math.Round(unitList * CostShareOfList, 2);
            if (users.IsSalesPerson(userName) || line.PriceBreaks != null)
            {
                result.PricingRfq = new QuoteLinePricingRfq
                {
                    UnitCost = users.IsSalesPerson(userName) ? cost : 0,
                    UnitCostDisplay = users.IsSalesPerson(userName) ? products.Money(cost) : string.Empty,
                    ListPrice = unitList,
                    ListPriceDisplay = products.Money(unitList),
                    CustomerPrice = listPrice?.UnitNetPrice ?? 0,
                    CustomerPriceDisplay = products.Money(listPrice?.UnitNetPrice ?? 0),
                    MinimumPriceAllowed = MinimumPrice(unitList),
                    MinimumPriceDisplay = products.Money(MinimumPrice(unitList)),
                    PriceBreaks = line.PriceBreaks?.Select(o => new QuoteLinePriceBreak
                    {
                        StartQty = o.StartQty,
                        EndQty = o.EndQty,
                        Price = o.Price,
                        PriceDispaly = products.Money(o.Price ?? 0),
                        CalculationMethod = o.CalculationMethod,
                        Percent = o.Percent
                    }).ToList()
                };
            }
        }

        /// <summary>The quoted price of a line for a quantity: the break whose range holds it.</summary>
        private ProductPriceDto QuotedPrice(QuoteRecord quote, QuoteLineRecord line, decimal quantity)
        {
            var product = products.Find(line.ProductId);
            var list = products.Price(product, 1, line.UnitOfMeasure)?.UnitListPrice ?? 0;
            var breaks = line.PriceBreaks.OrderBy(o => o.StartQty ?? 0).ToList();
            var unitPrice = (breaks.LastOrDefault(o => (o.StartQty ?? 0) <= quantity) ?? breaks[0]).Price ?? 0;
            return new ProductPriceDto
            {
                ProductId = line.ProductId,
                UnitOfMeasure = line.UnitOfMeasure,
                QtyOrdered = quantity,
                UnitListPrice = list,
                UnitListPriceDisplay = products.Money(list),
                UnitNetPrice = unitPrice,
                UnitNetPriceDisplay = products.Money(unitPrice),
                ExtendedUnitNetPrice = Math.Round(unitPrice * quantity, 2),
                ExtendedUnitNetPriceDisplay = products.Money(Math.Round(unitPrice * quantity, 2)),
                IsOnSale = false,
                UnitListBreakPrices = breaks.Select(o => new BreakPriceDto
                {
                    BreakQty = o.StartQty ?? 1,
                    BreakQtyDisplay = (o.StartQty ?? 1).ToString("#,0.##", CultureInfo.InvariantCulture),
                    BreakPrice = o.Price ?? 0,
                    BreakPriceDisplay = products.Money(o.Price ?? 0)
                }).ToList()
            };
        }

        private void Total(Cart cart, IList<QuoteLine> lines)
        {
            Total(cart, lines.Cast<CartLine>().ToList());
        }

        private void Total(Cart cart, IList<CartLine> lines)
        {
            cart.LineCount = lines.Count;
            cart.TotalQtyOrdered = lines.Sum(o => o.QtyOrdered);
            cart.OrderSubTotal = lines.Sum(o => o.Pricing?.ExtendedUnitNetPrice ?? 0);
            cart.OrderSubTotalDisplay = products.Money(cart.OrderSubTotal);
            cart.OrderGrandTotal = cart.OrderSubTotal - cart.OrderDiscountAmount + cart.ShippingAndHandling + cart.TotalTax;
            cart.OrderGrandTotalDisplay = products.Money(cart.OrderGrandTotal);
        }

        private static decimal MinimumPrice(decimal listPrice)
        {
            return Math.Round(listPrice * CostShareOfList * (1 + MinimumMarkup), 2);
        }

        /// <summary>Breaks in start order, each ending where the next starts (the last: 0, no end).</summary>
        private static void NormalizeBreaks(List<QuoteLinePriceBreak> breaks)
        {
            if (breaks == null)
            {
                return;
            }

            breaks.Sort((a, b) => (a.StartQty ?? 0).CompareTo(b.StartQty ?? 0));
            for (var i = 0; i < breaks.Count; i++)
            {
                breaks[i].EndQty = i < breaks.Count - 1 ? (breaks[i + 1].StartQty ?? 0) - 1 : 0;
            }
        }

        private QuoteMessage NewMessage(string userName, string body)
        {
            return new QuoteMessage
            {
                Id = Guid.NewGuid().ToString(),
                DisplayName = users.DisplayName(userName),
                Body = body,
                CreatedDate = DateTimeOffset.Now
            };
        }

        private static string StatusDisplay(string status)
        {
            switch (status)
            {
                case "AwaitingApproval":
                    return "Awaiting Approval";
                case "JobAccepted":
                    return "Active";
                default:
                    return status;
            }
        }

        private static string FullAddress(Address address)
        {
            if (address == null)
            {
                return null;
            }

            var cityLine = $"{address.City}, {address.State?.Abbreviation} {address.PostalCode}".Trim().Trim(',');
            return string.Join(", ", new[] { address.CompanyName, address.Address1, address.Address2, cityLine }.Where(o => !string.IsNullOrWhiteSpace(o)));
        }

        private static List<string> Split(string value)
        {
            return (value ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        }

        private static DateTimeOffset? Date(string value)
        {
            return DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : (DateTimeOffset?)null;
        }
    }

    public static class QuoteEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var seed = Json.Load<QuoteSeed>(seedDirectory, "quotes.json");
            services.AddSingleton(provider => new ProductLookup(provider));
            services.AddSingleton(provider => new UserLookup(provider));
            services.AddSingleton(provider => new QuoteStore(seed, provider.GetRequiredService<ProductLookup>(), provider.GetRequiredService<UserLookup>(), provider));
        }

        public static void Map(WebApplication app)
        {
            // Made now, so the carts of the seeded quotes already sent are with the cart area.
            app.Services.GetRequiredService<QuoteStore>();

            app.MapGet("/api/v1/quotes", (HttpContext context, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var quotes = store.GetQuotes(user, context.Request.Query);
                var page = QueryValues.Page(quotes, QueryValues.Int(context.Request, "page", 1), QueryValues.Int(context.Request, "pageSize", 16), out var pagination);
                return Json.Ok(new GetQuoteCollectionResult { Quotes = page, Pagination = pagination });
            });

            app.MapPost("/api/v1/quotes", async (HttpContext context, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var quote = store.RequestQuote(user, await Json.Read<SalesRepRequesteAQuoteParameters>(context.Request), out var error);
                return quote == null ? Results.BadRequest(new { message = error }) : Json.Ok(quote);
            });

            app.MapGet("/api/v1/quotes/users", (HttpContext context, QuoteStore store, UserLookup users) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return users.IsSalesPerson(user) ? Json.Ok(store.GetUsers(user)) : Results.BadRequest(new { message = "Only a sales rep makes quotes for other users." });
            });

            app.MapGet("/api/v1/quotes/salesreps", (HttpContext context, QuoteStore store) =>
            {
                return Auth.UserName(context) == null ? Results.Unauthorized() : Json.Ok(store.GetSalesReps());
            });

            app.MapGet("/api/v1/quotes/{id}", (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var quote = store.GetQuote(user, id);
                return quote == null ? Results.NotFound(new { message = "Quote not found." }) : Json.Ok(quote);
            });

            app.MapPatch("/api/v1/quotes/{id}", async (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var quote = store.UpdateQuote(user, id, await Json.Read<QuoteDto>(context.Request), out var error);
                return quote == null ? Results.BadRequest(new { message = error }) : Json.Ok(quote);
            });

            app.MapDelete("/api/v1/quotes/{id}", (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                return store.Delete(user, id) ? Results.NoContent() : Results.BadRequest(new { message = "This quote cannot be deleted." });
            });

            app.MapPost("/api/v1/quotes/{id}/quoteall", async (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var quote = store.QuoteAll(user, id, await Json.Read<QuoteAllBody>(context.Request) ?? new QuoteAllBody(), out var error);
                return quote == null ? Results.BadRequest(new { message = error }) : Json.Ok(quote);
            });

            app.MapGet("/api/v1/quotes/{id}/quotelines/{lineId}", (HttpContext context, string id, string lineId, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var line = store.GetLine(user, id, lineId);
                return line == null ? Results.NotFound(new { message = "Quote line not found." }) : Json.Ok(line);
            });

            app.MapPatch("/api/v1/quotes/{id}/quotelines/{lineId}", async (HttpContext context, string id, string lineId, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var line = store.UpdateLine(user, id, lineId, await Json.Read<QuoteLine>(context.Request), out var error);
                return line == null ? Results.BadRequest(new { message = error }) : Json.Ok(line);
            });

            app.MapGet("/api/v1/jobquotes", (HttpContext context, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                return user == null ? Results.Unauthorized() : Json.Ok(new GetJobQuoteCollectionResult { JobQuotes = store.GetJobQuotes(user) });
            });

            app.MapGet("/api/v1/jobquotes/{id}", (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var jobQuote = store.GetJobQuote(user, id);
                return jobQuote == null ? Results.NotFound(new { message = "Job quote not found." }) : Json.Ok(jobQuote);
            });

            app.MapPatch("/api/v1/jobquotes/{id}", async (HttpContext context, string id, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var jobQuote = store.GenerateOrder(user, id, await Json.Read<JobQuoteUpdateParameter>(context.Request), out var error);
                return jobQuote == null ? Results.BadRequest(new { message = error }) : Json.Ok(jobQuote);
            });

            app.MapPost("/api/v1/messages", async (HttpContext context, QuoteStore store) =>
            {
                var user = Auth.UserName(context);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                var message = store.AddMessage(user, await Json.Read<MessageDto>(context.Request));
                return message == null ? Results.BadRequest(new { message = "The message was not sent." }) : Json.Ok(message);
            });
        }
    }
}

namespace CommerceServer
{
    /// <summary>
    /// What the quote, wish list and VMI areas read of the catalog area's state: products,
    /// their prices and stock.
    /// </summary>
    public class ProductLookup
    {
        private readonly IServiceProvider services;

        public ProductLookup(IServiceProvider services)
        {
            this.services = services;
        }

        public string CurrencySymbol => "$";

        private CatalogStore Catalog => services.GetRequiredService<CatalogStore>();

        /// <summary>A product by id; null when unknown.</summary>
        public Product Find(Guid productId)
        {
            return productId == Guid.Empty ? null : Catalog.FindProduct(productId);
        }

        /// <summary>A product by its product number; null when unknown.</summary>
        public Product FindByNumber(string erpNumber)
        {
            return string.IsNullOrEmpty(erpNumber) ? null : Catalog.FindProductByNumber(erpNumber);
        }

        /// <summary>The catalog price of a quantity in a unit (the product's default unit when null); null for no product.</summary>
        public ProductPriceDto Price(Product product, decimal qtyOrdered, string unitOfMeasure)
        {
            return product == null ? null : Catalog.PriceProduct(product.Id, unitOfMeasure, qtyOrdered);
        }

        public AvailabilityDto Availability(Product product, string unitOfMeasure)
        {
            return product == null ? null : Catalog.GetAvailability(product.Id, unitOfMeasure);
        }

        /// <summary>A line to order: the order area prices it.</summary>
        public CartLine ToCartLine(Product product, decimal qtyOrdered, string unitOfMeasure, string notes)
        {
            return new CartLine
            {
                ProductId = product.Id,
                QtyOrdered = qtyOrdered,
                UnitOfMeasure = string.IsNullOrEmpty(unitOfMeasure) ? product.UnitOfMeasure : unitOfMeasure,
                Notes = notes
            };
        }

        /// <summary>Copies what a line shows of its product onto the line.</summary>
        public void Describe(CartLine line, Product product)
        {
            var unit = product.ProductUnitOfMeasures?.FirstOrDefault(o => string.Equals(o.UnitOfMeasure, line.UnitOfMeasure, StringComparison.OrdinalIgnoreCase));
            line.UnitOfMeasure = string.IsNullOrEmpty(line.UnitOfMeasure) ? product.UnitOfMeasure : line.UnitOfMeasure;
            line.ShortDescription = product.ShortDescription;
            line.SmallImagePath = product.SmallImagePath;
            line.ErpNumber = product.ERPNumber;
            line.ManufacturerItem = product.ManufacturerItem;
            line.CustomerName = product.CustomerName;
            line.Brand = product.Brand;
            line.ProductUri = product.UrlSegment;
            line.UnitOfMeasureDisplay = unit?.UnitOfMeasureDisplay ?? product.UnitOfMeasureDisplay;
            line.UnitOfMeasureDescription = unit?.Description ?? product.UnitOfMeasureDescription;
            line.QuoteRequired = product.QuoteRequired;
            line.Availability = Availability(product, line.UnitOfMeasure);
        }

        public string Money(decimal value)
        {
            return CurrencySymbol + value.ToString("#,##0.00", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// What the quote, wish list and VMI areas read of the users and customers areas' state.
    /// </summary>
    public class UserLookup
    {
        private readonly IServiceProvider services;

        public UserLookup(IServiceProvider services)
        {
            this.services = services;
        }

        private UserStore Users => services.GetRequiredService<UserStore>();

        private SessionStore Sessions => services.GetRequiredService<SessionStore>();

        public bool IsSalesPerson(string userName)
        {
            return !string.IsNullOrEmpty(userName) && Users.Find(userName)?.IsSalesPerson == true;
        }

        /// <summary>First and last name; the user name when there is none.</summary>
        public string DisplayName(string userName)
        {
            var name = string.IsNullOrEmpty(userName) ? null : Users.Find(userName)?.DisplayName;
            return string.IsNullOrWhiteSpace(name) ? userName : name;
        }

        /// <summary>A sales rep's own number, or the number of the rep assigned to a buyer.</summary>
        public string SalespersonNumber(string userName)
        {
            var user = string.IsNullOrEmpty(userName) ? null : Users.Find(userName);
            return user == null ? null : user.IsSalesPerson ? user.SalespersonNumber : user.AssignedSalespersonNumber;
        }

        public string SalespersonName(string userName)
        {
            var number = SalespersonNumber(userName);
            var rep = Users.All.FirstOrDefault(o => o.IsSalesPerson && !string.IsNullOrEmpty(number) && o.SalespersonNumber == number);
            return rep?.DisplayName;
        }

        /// <summary>The bill-to of the user's session (the customer they buy for); null when none.</summary>
        public BillTo BillTo(string userName)
        {
            return string.IsNullOrEmpty(userName) ? null : Sessions.ForUser(userName).BillTo;
        }

        /// <summary>The ship-to of the user's session; null when none.</summary>
        public ShipTo ShipTo(string userName)
        {
            return string.IsNullOrEmpty(userName) ? null : Sessions.ForUser(userName).ShipTo;
        }

        /// <summary>User names of the buyers a sales rep looks after.</summary>
        public List<string> Buyers(string salesRep)
        {
            var number = SalespersonNumber(salesRep);
            return Users.All.Where(o => !o.IsSalesPerson && !string.IsNullOrEmpty(number) && o.AssignedSalespersonNumber == number).Select(o => o.UserName).ToList();
        }

        public List<string> SalesReps()
        {
            return Users.All.Where(o => o.IsSalesPerson).Select(o => o.UserName).ToList();
        }
    }
}
