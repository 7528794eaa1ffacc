namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using Jalnotec.Commerce.API.Services.Attributes;

    /// <summary>
    /// Sorts of the wish list list.
    /// </summary>
    public enum WishListSortOrder
    {
        [SortOrder("Date Created", "Date Created", "CreatedOn DESC")]
        Created,

        [SortOrder("Name", "Name \u2191", "Name")]
        NameAscending,

        [SortOrder("Name", "Name \u2193", "Name DESC")]
        NameDescending,

        [SortOrder("Last Updated", "Last Updated", "UpdatedOn DESC")]
        Updated
    }
}
