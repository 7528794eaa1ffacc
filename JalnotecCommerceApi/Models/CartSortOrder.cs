namespace Jalnotec.Commerce.API.Models
{
    using Jalnotec.Commerce.API.Services.Attributes;

    /// <summary>
    /// Sorts of the saved orders list; every field descending first, then ascending.
    /// </summary>
    public enum CartSortOrder
    {
        [SortOrder("Date", "Date \u2193", "OrderDate DESC")]
        CreatedOnDescending,

        [SortOrder("Date", "Date \u2191", "OrderDate")]
        CreatedOnAscending,

        [SortOrder("Total", "Total \u2193", "OrderGrandTotal DESC")]
        TotalDescending,

        [SortOrder("Total", "Total \u2191", "OrderGrandTotal")]
        TotalAscending
    }
}
