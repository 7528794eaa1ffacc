/*
 * Each SortOrder attribute holds a field name shared by both directions, a label with a direction
 * mark, and the sort value such as "OrderDate DESC".
 */
namespace Jalnotec.Commerce.API.Models
{
    using Jalnotec.Commerce.API.Services.Attributes;

    /// <summary>
    /// Sorts of the order history; every field descending first, then ascending.
    /// </summary>
    public enum OrderSortOrder
    {
        /// <summary>
        /// The value without DESC sorts the same field ascending.
        /// </summary>
        [SortOrder("Date", "Date \u2193", "OrderDate DESC")]
        CreatedOnDescending,

        [SortOrder("Date", "Date \u2191", "OrderDate")]
        CreatedOnAscending,

        /// <summary>
        /// OrderNumber is the ERP number when there is one, else the web number.
        /// </summary>
        [SortOrder("Order Number", "Order Number \u2193", "OrderNumber DESC")]
        OrderNumberDescending,

        [SortOrder("Order Number", "Order Number \u2191", "OrderNumber")]
        OrderNumberAscending,

        [SortOrder("Total", "Total \u2193", "OrderTotal DESC")]
        TotalDescending,

        [SortOrder("Total", "Total \u2191", "OrderTotal")]
        TotalAscending,

        /// <summary>
        /// Sorts by the ERP status code, not by StatusDisplay.
        /// </summary>
        [SortOrder("Status", "Status \u2193", "Status DESC")]
        StatusDescending,

        [SortOrder("Status", "Status \u2191", "Status")]
        StatusAscending,

        /// <summary>
        /// The label says PO Number, but the sort value uses the CustomerPO field.
        /// </summary>
        [SortOrder("PO Number", "PO Number \u2193", "CustomerPO DESC")]
        CustomerPODescending,

        [SortOrder("PO Number", "PO Number \u2191", "CustomerPO")]
        CustomerPOAscending
    }
}
