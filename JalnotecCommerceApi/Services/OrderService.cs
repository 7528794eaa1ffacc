/*
 * Reads orders, single orders and order status mappings through GetAsyncWithCachedResponse.
 * GetOrders builds its query string from the filled-in parameters with Add. The class also holds
 * the order list's filter choices between calls. GetOrderListForRequest expands one chosen sort
 * into the sort keys that are actually requested, adding an order-number tie-breaker.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Order history over /api/v1/orders; also keeps the status filter chosen on the order list.
    /// </summary>
    public class OrderService : ServiceBase, IOrderService
    {
        private const string OrdersUrl = "/api/v1/orders";
        private const string OrderStatusMappingsUrl = "/api/v1/orderstatusmappings";

        public OrderService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
            // Starts as an empty list so callers can add filter ids without a null check.
            SelectedFilterValueIds = new List<string>();
        }

        public List<string> SelectedFilterValueIds { get; set; }

        /// <summary>
        /// This count is set by callers; nothing here derives it from SelectedFilterValueIds.
        /// </summary>
        public int SelectedFiltersCount { get; set; }

        /// <summary>
        /// Builds a new list on each read, with every OrderSortOrder member in declaration order.
        /// </summary>
        public List<OrderSortOrder> AvailableSortOrders => Enum.GetValues(typeof(OrderSortOrder)).Cast<OrderSortOrder>().ToList();

        /// <summary>
        /// Returns the chosen sort first, then an order-number sort that settles ties. For example,
        /// TotalAscending gives [TotalAscending, OrderNumberAscending], and any sort not listed
        /// gets OrderNumberDescending. An order-number sort is returned alone.
        /// </summary>
        public List<OrderSortOrder> GetOrderListForRequest(OrderSortOrder sortOrder)
        {
            var sortOrders = new List<OrderSortOrder> { sortOrder };
            switch (sortOrder)
            {
                case OrderSortOrder.OrderNumberDescending:
                case OrderSortOrder.OrderNumberAscending:
                    break;
                case OrderSortOrder.CreatedOnAscending:
                case OrderSortOrder.TotalAscending:
                case OrderSortOrder.StatusAscending:
                case OrderSortOrder.CustomerPOAscending:
                    sortOrders.Add(OrderSortOrder.OrderNumberAscending);
                    break;
                default:
                    sortOrders.Add(OrderSortOrder.OrderNumberDescending);
                    break;
            }

            return sortOrders;
        }

        public Task<GetOrderCollectionResult> GetOrders(OrdersQueryParameters parameters)
        {
            var query = new List<string>();
            if (parameters != null)
            {
                Add(query, "page", parameters.Page?.ToString());
                Add(query, "pageSize", parameters.PageSize?.ToString());
                Add(query, "sort", parameters.Sort);
                Add(query, "search", parameters.Search);
                // Statuses are joined with commas and then escaped as one value; for example, Open
                // and Shipped become status=Open%2CShipped. An empty or null list sends no status.
                if (parameters.Status != null && parameters.Status.Count > 0)
                {
                    Add(query, "status", string.Join(",", parameters.Status));
                }

                if (parameters.VmiOrdersOnly)
                {
                    Add(query, "vmiOrdersOnly", "true");
                }

                // vmiLocationId is sent only when it has a value.
                Add(query, "vmiLocationId", parameters.VmiLocationId?.ToString());
            }

            return GetAsyncWithCachedResponse<GetOrderCollectionResult>(OrdersUrl + (query.Count == 0 ? string.Empty : "?" + string.Join("&", query)));
        }

        public Task<Order> GetOrder(string orderNumber)
        {
            if (string.IsNullOrEmpty(orderNumber))
            {
                return Task.FromResult<Order>(null);
            }

            // The expand list asks for lines, shipments and promotions in the same response as the
            // order.
            return GetAsyncWithCachedResponse<Order>($"{OrdersUrl}/{Uri.EscapeDataString(orderNumber)}?expand=orderlines,shipments,promotions");
        }

        public Task<List<OrderStatusMapping>> GetOrderStatusMappings()
        {
            return GetAsyncWithCachedResponse<List<OrderStatusMapping>>(OrderStatusMappingsUrl);
        }

        private static void Add(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                query.Add(name + "=" + Uri.EscapeDataString(value));
            }
        }
    }
}
