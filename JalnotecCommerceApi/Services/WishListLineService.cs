/*
 * Lists, updates and deletes the lines of one wish list. Listing goes through the cached GET, and
 * the writes go straight to the server.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Attributes;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Wish list lines over /api/v1/wishlists/{wishListId}/wishlistlines.
    /// </summary>
    public class WishListLineService : ServiceBase, IWishListLineService
    {
        public WishListLineService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<WishListLineCollectionModel> GetWishListLines(Guid wishListId, int page = 1, int pageSize = 16, WishListLineSortOrder sortOrder = WishListLineSortOrder.DateAddedDescending, string query = null)
        {
            // The defaults give page 1, 16 lines and date-added-descending order; a null sort
            // value still sends an empty sort parameter.
            var url = $"{LinesUrl(wishListId)}?page={page}&pageSize={pageSize}&sort={Uri.EscapeDataString(SortOrderAttribute.GetSortOrderValue(sortOrder) ?? string.Empty)}";
            if (!string.IsNullOrWhiteSpace(query))
            {
                // A blank query is left out; otherwise it is trimmed and escaped, so " red pen "
                // becomes query=red%20pen.
                url += "&query=" + Uri.EscapeDataString(query.Trim());
            }

            return GetAsyncWithCachedResponse<WishListLineCollectionModel>(url);
        }

        public Task<WishListLine> UpdateWishListLine(Guid wishListId, WishListLine wishListLine)
        {
            // A null line completes at once with null and sends nothing; a failed PATCH also gives
            // null.
            if (wishListLine == null)
            {
                return Task.FromResult<WishListLine>(null);
            }

            return PatchAsyncNoCache<WishListLine>(LinesUrl(wishListId) + "/" + wishListLine.Id, wishListLine);
        }

        public Task<bool> DeleteWishListLine(Guid wishListId, Guid wishListLineId)
        {
            // True only when the server answers with a success status.
            return DeleteAsyncNoCache(LinesUrl(wishListId) + "/" + wishListLineId);
        }

        private static string LinesUrl(Guid wishListId)
        {
            return "/api/v1/wishlists/" + wishListId + "/wishlistlines";
        }
    }
}
