// Order history area of the CommerceServer stand-in: the orders of each user (seeded, and made
// from carts at checkout), searched, filtered, sorted and paged; status names come from the seed.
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
    /// seed/orders.json.
    /// </summary>
    public class OrderSeed
    {
        /// <summary>Number of the next web order ("WEB" + number).</summary>
        public int NextOrderNumber { get; set; }

        public List<OrderStatusMapping> OrderStatusMappings { get; set; }

        public List<StoredOrder> Orders { get; set; }
    }

    /// <summary>
    /// An order and the user it belongs to.
    /// </summary>
    public class StoredOrder
    {
        public string UserName { get; set; }

        public Order Order { get; set; }
    }

    /// <summary>
    /// Every user's orders. Orders are made from submitted carts (or from lines, for VMI); their
    /// totals are worked out from their lines.
    /// </summary>
    public class OrderStore
    {
        private readonly object sync = new object();
        private readonly IServiceProvider services;
        private int nextOrderNumber;

        public OrderStore(OrderSeed seed, IServiceProvider services)
        {
            this.services = services;
            nextOrderNumber = seed?.NextOrderNumber > 0 ? seed.NextOrderNumber : 1001;
            OrderStatusMappings = seed?.OrderStatusMappings ?? new List<OrderStatusMapping>();
            Orders = seed?.Orders ?? new List<StoredOrder>();
            foreach (var stored in Orders)
            {
                stored.Order.Id = stored.Order.Id ?? Guid.NewGuid().ToString();
                stored.Order.OrderNumber = string.IsNullOrEmpty(stored.Order.ErpOrderNumber) ? stored.Order.WebOrderNumber : stored.Order.ErpOrderNumber;
                stored.Order.OrderLines = stored.Order.OrderLines ?? new List<OrderLine>();
                stored.Order.ShipmentPackages = stored.Order.ShipmentPackages ?? new List<ShipmentPackageDto>();
                stored.Order.OrderPromotions = stored.Order.OrderPromotions ?? new List<Promotion>();
                Total(stored.Order);
            }
        }

        public List<OrderStatusMapping> OrderStatusMappings { get; }

        public List<StoredOrder> Orders { get; }

        /// <summary>
        /// Makes an order of the given lines (priced from the catalog) for the user, e.g. from a
        /// VMI location's bins.
        /// </summary>
        public Order PlaceOrder(string userName, IList<CartLine> lines, Guid? vmiLocationId)
        {
            var carts = services.GetRequiredService<CartStore>();
            var cart = carts.PriceLines(userName, lines);
            return PlaceOrder(userName, cart, null, vmiLocationId);
        }

        /// <summary>Makes an order of a priced cart (its lines, addresses, shipping, promotions and totals).</summary>
        public Order PlaceOrder(string userName, Cart cart, IList<Promotion> promotions, Guid? vmiLocationId)
        {
            var order = new Order
            {
                Id = Guid.NewGuid().ToString(),
                OrderDate = DateTimeOffset.Now,
                Status = "Submitted",
                CustomerPO = cart.PoNumber,
                Notes = cart.Notes,
                ShipCode = cart.ShipVia?.Description,
                ShipViaDescription = cart.ShipVia == null ? null : $"{cart.Carrier?.Description} {cart.ShipVia.Description}".Trim(),
                FulfillmentMethod = CartCustomer.FulfillmentMethod(services, userName),
                RequestedDeliveryDateDisplay = ParseDate(cart.RequestedDeliveryDate) ?? ParseDate(cart.RequestedPickUpDate),
                CurrencySymbol = MoneyDisplay.Symbol,
                ShippingCharges = cart.ShippingAndHandling,
                TotalTax = cart.TotalTax,
                VmiLocationId = vmiLocationId,
                CanAddToCart = true,
                BillToCompanyName = cart.BillTo?.CompanyName,
                BillToAddress1 = cart.BillTo?.Address1,
                BillToAddress2 = cart.BillTo?.Address2,
                BillToCity = cart.BillTo?.City,
                BillToState = cart.BillTo?.State?.Abbreviation,
                BillToPostalCode = cart.BillTo?.PostalCode,
                ShipToCompanyName = cart.ShipTo?.CompanyName,
                ShipToAddress1 = cart.ShipTo?.Address1,
                ShipToAddress2 = cart.ShipTo?.Address2,
                ShipToCity = cart.ShipTo?.City,
                ShipToState = cart.ShipTo?.State?.Abbreviation,
                ShipToPostalCode = cart.ShipTo?.PostalCode,
                ShipmentPackages = new List<ShipmentPackageDto>(),
                OrderPromotions = promotions?.ToList() ?? new List<Promotion>(),
                OrderLines = (cart.CartLines ?? new List<CartLine>()).Select((line, index) => new OrderLine
                {
                    Id = Guid.NewGuid().ToString(),
                    LineNumber = index + 1,
                    ProductId = line.ProductId?.ToString(),
                    ProductUri = line.ProductUri,
                    ProductErpNumber = line.ErpNumber,
                    ShortDescription = line.ShortDescription,
                    SmallImagePath = line.SmallImagePath,
                    ManufacturerItem = line.ManufacturerItem,
                    CustomerProductNumber = line.CustomerName,
                    QtyOrdered = line.QtyOrdered,
                    UnitOfMeasure = line.UnitOfMeasure,
                    UnitOfMeasureDisplay = line.UnitOfMeasureDisplay,
                    UnitListPrice = line.Pricing?.UnitListPrice ?? 0,
                    UnitNetPrice = line.Pricing?.UnitNetPrice ?? 0,
                    Notes = line.Notes,
                    Properties = new Dictionary<string, string>()
                }).ToList(),
                Properties = new Dictionary<string, string>()
            };

            lock (sync)
            {
                order.WebOrderNumber = "WEB" + nextOrderNumber++.ToString(CultureInfo.InvariantCulture);
                order.OrderNumber = order.WebOrderNumber;
                Total(order);
                Orders.Add(new StoredOrder { UserName = userName, Order = order });
            }

            return order;
        }

        /// <summary>Takes the next web order number (for carts waiting for approval).</summary>
        public string NextOrderNumber()
        {
            lock (sync)
            {
                return "WEB" + nextOrderNumber++.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A user's order by web or ERP number; null when it is not theirs.</summary>
        public Order Find(string userName, string orderNumber)
        {
            lock (sync)
            {
                return Orders.FirstOrDefault(o => o.UserName == userName
                    && (string.Equals(o.Order.WebOrderNumber, orderNumber, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(o.Order.ErpOrderNumber, orderNumber, StringComparison.OrdinalIgnoreCase)))?.Order;
            }
        }

        public List<Order> ForUser(string userName)
        {
            lock (sync)
            {
                return Orders.Where(o => o.UserName == userName).Select(o => o.Order).ToList();
            }
        }

        /// <summary>Line totals, subtotal, discount, total and every display text, from lines and charges.</summary>
        private void Total(Order order)
        {
            foreach (var line in order.OrderLines)
            {
                line.TotalNetPrice = MoneyDisplay.Round(line.UnitNetPrice * line.QtyOrdered);
                line.UnitListPriceDisplay = MoneyDisplay.Format(line.UnitListPrice);
                line.UnitNetPriceDisplay = MoneyDisplay.Format(line.UnitNetPrice);
                line.TotalNetPriceDisplay = MoneyDisplay.Format(line.TotalNetPrice);
                line.UnitOfMeasureDisplay = line.UnitOfMeasureDisplay ?? line.UnitOfMeasure;
            }

            foreach (var promotion in order.OrderPromotions)
            {
                promotion.AmountDisplay = MoneyDisplay.Format(promotion.Amount);
            }

            order.OrderSubTotal = order.OrderLines.Sum(o => o.TotalNetPrice);
            if (order.OrderPromotions.Count > 0)
            {
                order.OrderDiscountAmount = order.OrderPromotions.Where(o => !o.IsShippingDiscount).Sum(o => o.Amount);
            }

            order.OrderTotal = order.OrderSubTotal - order.OrderDiscountAmount + order.ShippingCharges + order.HandlingCharges + order.OtherCharges + order.TotalTax;
            order.OrderSubTotalDisplay = MoneyDisplay.Format(order.OrderSubTotal);
            order.OrderDiscountAmountDisplay = MoneyDisplay.Format(order.OrderDiscountAmount);
            order.ShippingChargesDisplay = MoneyDisplay.Format(order.ShippingCharges);
            order.HandlingChargesDisplay = MoneyDisplay.Format(order.HandlingCharges);
            order.OtherChargesDisplay = MoneyDisplay.Format(order.OtherCharges);
            order.TotalTaxDisplay = MoneyDisplay.Format(order.TotalTax);
            order.OrderTotalDisplay = MoneyDisplay.Format(order.OrderTotal);
            order.CurrencySymbol = MoneyDisplay.Symbol;
            order.StatusDisplay = OrderStatusMappings.FirstOrDefault(o => o.ErpOrderStatus == order.Status)?.DisplayName ?? order.Status;
        }

        private static DateTime? ParseDate(string text)
        {
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date.DateTime : (DateTime?)null;
        }
    }

    public static class OrderEndpoints
    {
        private const int DefaultPageSize = 16;

        public static void Register(IServiceCollection services, string seedDirectory)
        {
            var seed = Json.Load<OrderSeed>(seedDirectory, "orders.json");
            services.AddSingleton(provider => new OrderStore(seed, provider));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/orders", (HttpContext context, OrderStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var query = context.Request.Query;
                IEnumerable<Order> orders = store.ForUser(userName);

                var search = query["search"].ToString().Trim();
                if (search.Length > 0)
                {
                    orders = orders.Where(o => Contains(o.WebOrderNumber, search) || Contains(o.ErpOrderNumber, search) || Contains(o.CustomerPO, search));
                }

                var statuses = query["status"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (statuses.Length > 0)
                {
                    orders = orders.Where(o => statuses.Contains(o.Status, StringComparer.OrdinalIgnoreCase));
                }

                if (string.Equals(query["vmiOrdersOnly"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    orders = orders.Where(o => o.VmiLocationId.HasValue);
                }

                if (Guid.TryParse(query["vmiLocationId"], out var vmiLocationId))
                {
                    orders = orders.Where(o => o.VmiLocationId == vmiLocationId);
                }

                var sorted = ListQuery.Sort(orders, query["sort"], OrderKey, "OrderDate DESC,OrderNumber DESC");
                var page = ListQuery.Page(sorted, query, DefaultPageSize, out var pagination);
                return Json.Ok(new GetOrderCollectionResult
                {
                    Orders = page.Select(Summary).ToList(),
                    Pagination = pagination
                });
            });

            app.MapGet("/api/v1/orders/{orderNumber}", (HttpContext context, string orderNumber, OrderStore store) =>
            {
                var userName = Auth.UserName(context);
                if (userName == null)
                {
                    return Results.Unauthorized();
                }

                var order = store.Find(userName, orderNumber);
                if (order == null)
                {
                    return Results.NotFound("Order not found.");
                }

                var expand = context.Request.Query["expand"].ToString().ToLowerInvariant().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                var reply = Summary(order);
                reply.OrderLines = expand.Contains("orderlines") ? order.OrderLines : null;
                reply.ShipmentPackages = expand.Contains("shipments") ? order.ShipmentPackages : null;
                reply.OrderPromotions = expand.Contains("promotions") ? order.OrderPromotions : null;
                return Json.Ok(reply);
            });

            app.MapGet("/api/v1/orderstatusmappings", (OrderStore store) => Json.Ok(store.OrderStatusMappings));
        }

        private static bool Contains(string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Func<Order, object> OrderKey(string key)
        {
            switch (key.ToLowerInvariant())
            {
                case "orderdate":
                    return o => o.OrderDate;
                case "ordernumber":
                    return o => o.OrderNumber;
                case "ordertotal":
                    return o => o.OrderTotal;
                case "status":
                    return o => o.StatusDisplay;
                case "customerpo":
                    return o => o.CustomerPO;
                default:
                    return null;
            }
        }

        /// <summary>A copy of the order without its lines, shipments and promotions.</summary>
        private static Order Summary(Order order)
        {
            var copy = (Order)order.Clone();
            copy.OrderLines = null;
            copy.ShipmentPackages = null;
            copy.OrderPromotions = null;
            return copy;
        }
    }

    /// <summary>
    /// Sorting ("Key DESC,Key2") and paging of list answers.
    /// </summary>
    public static class ListQuery
    {
        /// <summary>
        /// Orders items by the comma-separated sort (keys the keyOf function does not know are
        /// skipped); with no known key, by the fallback sort.
        /// </summary>
        public static List<T> Sort<T>(IEnumerable<T> items, string sort, Func<string, Func<T, object>> keyOf, string fallbackSort)
        {
            var ordered = Apply(items, sort, keyOf) ?? Apply(items, fallbackSort, keyOf);
            return (ordered ?? items).ToList();
        }

        /// <summary>The page asked for by the "page" and "pageSize" query values, and its pagination.</summary>
        public static List<T> Page<T>(List<T> items, IQueryCollection query, int defaultPageSize, out Pagination pagination)
        {
            var page = int.TryParse(query["page"], out var askedPage) && askedPage > 0 ? askedPage : 1;
            var pageSize = int.TryParse(query["pageSize"], out var askedSize) && askedSize > 0 ? askedSize : defaultPageSize;
            pagination = new Pagination
            {
                Page = page,
                PageSize = pageSize,
                TotalItemCount = items.Count,
                NumberOfPages = (items.Count + pageSize - 1) / pageSize,
                SortType = query["sort"].ToString()
            };
            return items.Skip((page - 1) * pageSize).Take(pageSize).ToList();
        }

        private static IOrderedEnumerable<T> Apply<T>(IEnumerable<T> items, string sort, Func<string, Func<T, object>> keyOf)
        {
            IOrderedEnumerable<T> ordered = null;
            foreach (var part in (sort ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var key = keyOf(words[0]);
                if (key == null)
                {
                    continue;
                }

                var descending = words.Length > 1 && words[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);
                if (ordered == null)
                {
                    ordered = descending ? items.OrderByDescending(key, ValueComparer.Instance) : items.OrderBy(key, ValueComparer.Instance);
                }
                else
                {
                    ordered = descending ? ordered.ThenByDescending(key, ValueComparer.Instance) : ordered.ThenBy(key, ValueComparer.Instance);
                }
            }

            return ordered;
        }

        /// <summary>Compares sort keys; nulls first, text without case.</summary>
        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                if (x is string textX && y is string textY)
                {
                    return string.Compare(textX, textY, StringComparison.OrdinalIgnoreCase);
                }

                return Comparer<object>.Default.Compare(x, y);
            }
        }
    }
}
