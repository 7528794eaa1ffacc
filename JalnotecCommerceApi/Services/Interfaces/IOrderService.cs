namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Models.Results;

    /// <summary>
    /// Order history of the user, and the status filter chosen on the order list.
    /// </summary>
    public interface IOrderService
    {
        /// <summary>ERP status codes chosen in the order filter.</summary>
        List<string> SelectedFilterValueIds { get; set; }

        int SelectedFiltersCount { get; set; }

        List<OrderSortOrder> AvailableSortOrders { get; }

        /// <summary>The sorts sent for a choice: the choice, then the order number as a tie-breaker.</summary>
        List<OrderSortOrder> GetOrderListForRequest(OrderSortOrder sortOrder);

        Task<GetOrderCollectionResult> GetOrders(OrdersQueryParameters parameters);

        /// <summary>An order by web or ERP number, with its lines, shipments and promotions.</summary>
        Task<Order> GetOrder(string orderNumber);

        Task<List<OrderStatusMapping>> GetOrderStatusMappings();
    }
}
