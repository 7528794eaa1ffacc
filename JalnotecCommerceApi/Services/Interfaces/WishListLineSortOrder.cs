namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using Jalnotec.Commerce.API.Services.Attributes;

    /// <summary>
    /// Sorts of the lines of a wish list; the first is the default.
    /// </summary>
    public enum WishListLineSortOrder
    {
        [SortOrder("Date Added", "Date Added \u2193", "CreatedOn DESC")]
        DateAddedDescending,

        [SortOrder("Date Added", "Date Added \u2191", "CreatedOn")]
        DateAddedAscending,

        [SortOrder("Product", "Product \u2191", "ShortDescription")]
        ProductAscending,

        [SortOrder("Product", "Product \u2193", "ShortDescription DESC")]
        ProductDescending
    }
}
