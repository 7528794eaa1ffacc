namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The lines of a wish list.
    /// </summary>
    public interface IWishListLineService
    {
        /// <summary>A page of a list's lines, sorted, optionally only those matching the query.</summary>
        Task<WishListLineCollectionModel> GetWishListLines(Guid wishListId, int page = 1, int pageSize = 16, WishListLineSortOrder sortOrder = WishListLineSortOrder.DateAddedDescending, string query = null);

        /// <summary>Saves a line's quantity and notes; null on failure.</summary>
        Task<WishListLine> UpdateWishListLine(Guid wishListId, WishListLine wishListLine);

        Task<bool> DeleteWishListLine(Guid wishListId, Guid wishListLineId);
    }
}
