namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services;

    /// <summary>
    /// The user's wish lists and the lists shared with them.
    /// </summary>
    public interface IWishListService
    {
        /// <summary>A page of lists, sorted, optionally only those whose name contains the query.</summary>
        Task<WishListCollectionModel> GetWishLists(int page = 1, int pageSize = 16, WishListSortOrder sortOrder = WishListSortOrder.Created, string query = null);

        /// <summary>One list with its lines; null when not found.</summary>
        Task<WishList> GetWishList(Guid wishListId);

        /// <summary>Creates a list; an empty name gets a default one. Null on failure.</summary>
        Task<WishList> CreateWishList(string name, string description);

        /// <summary>Creates a list; on failure the answer carries the server's message.</summary>
        Task<ServiceResponse<WishList>> CreateWishListWithErrorMessage(string name, string description);

        /// <summary>Saves the name and description of a list the user owns.</summary>
        Task<WishList> UpdateWishList(WishList wishList);

        Task<bool> DeleteWishList(Guid wishListId);

        /// <summary>Stops seeing a list another user shared.</summary>
        Task<bool> LeaveWishList(Guid wishListId);

        /// <summary>Adds products to a list (a product already there gets the quantity added).</summary>
        Task<bool> AddWishListLinesToWishList(Guid wishListId, WishListAddToCartCollection wishListLines);
    }
}
