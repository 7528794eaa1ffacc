/*
 * Lists, reads, creates, changes, deletes and leaves wish lists, and adds lines to one in a batch.
 * Reads use the cached GET without maxAge, so while online they always go to the server. Writes
 * use the no-cache calls and give null or false on failure, except CreateWishListWithErrorMessage,
 * which keeps the server's error for the caller. No write here clears the cache.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Attributes;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Wish lists over /api/v1/wishlists.
    /// </summary>
    public class WishListService : ServiceBase, IWishListService
    {
        private const string WishListsUrl = "/api/v1/wishlists";

        public WishListService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<WishListCollectionModel> GetWishLists(int page = 1, int pageSize = 16, WishListSortOrder sortOrder = WishListSortOrder.Created, string query = null)
        {
            // The defaults give page 1, 16 lists and the Created order; a null sort value sends an
            // empty sort parameter.
            var url = $"{WishListsUrl}?page={page}&pageSize={pageSize}&sort={Uri.EscapeDataString(SortOrderAttribute.GetSortOrderValue(sortOrder) ?? string.Empty)}";
            if (!string.IsNullOrWhiteSpace(query))
            {
                // A blank query is left out; otherwise it is trimmed and escaped.
                url += "&query=" + Uri.EscapeDataString(query.Trim());
            }

            return GetAsyncWithCachedResponse<WishListCollectionModel>(url);
        }

        public Task<WishList> GetWishList(Guid wishListId)
        {
            return GetAsyncWithCachedResponse<WishList>(WishListUrl(wishListId));
        }

        public Task<WishList> CreateWishList(string name, string description)
        {
            // The anonymous object serializes with the lower-case property names name and
            // description.
            return PostAsyncNoCache<WishList>(WishListsUrl, new { name, description });
        }

        public async Task<ServiceResponse<WishList>> CreateWishListWithErrorMessage(string name, string description)
        {
            // Sends the same body as CreateWishList but keeps the raw response. Null means no
            // answer came, or reading the response threw.
            var response = await PostAsyncRaw(WishListsUrl, new { name, description }).ConfigureAwait(false);
            if (response == null)
            {
                return null;
            }

            using (response)
            {
                try
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return new ServiceResponse<WishList> { Model = await ReadModelAsync<WishList>(response).ConfigureAwait(false) };
                    }

                    // Any status other than success gives Error with the status code and the
                    // body's message instead of Model.
                    return new ServiceResponse<WishList>
                    {
                        Error = new ErrorResponse
                        {
                            StatusCode = (int)response.StatusCode,
                            Message = await ReadMessageAsync(response).ConfigureAwait(false)
                        }
                    };
                }
                catch (Exception exception)
                {
                    TrackingService?.TrackException(exception);
                    return null;
                }
            }
        }

        public Task<WishList> UpdateWishList(WishList wishList)
        {
            // A null list completes at once with null and sends nothing.
            if (wishList == null)
            {
                return Task.FromResult<WishList>(null);
            }

            return PatchAsyncNoCache<WishList>(WishListUrl(wishList.Id), wishList);
        }

        public Task<bool> DeleteWishList(Guid wishListId)
        {
            return DeleteAsyncNoCache(WishListUrl(wishListId));
        }

        public Task<bool> LeaveWishList(Guid wishListId)
        {
            // Sends DELETE to the list's shares/current path rather than to the list itself.
            return DeleteAsyncNoCache(WishListUrl(wishListId) + "/shares/current");
        }

        public async Task<bool> AddWishListLinesToWishList(Guid wishListId, WishListAddToCartCollection wishListLines)
        {
            // A null or empty batch returns false without a request.
            if (wishListLines?.WishListLines == null || wishListLines.WishListLines.Count == 0)
            {
                return false;
            }

            var result = await PostAsyncNoCache<List<WishListLine>>(WishListUrl(wishListId) + "/wishlistlines/batch", wishListLines).ConfigureAwait(false);
            // Success means a parsed list came back. An empty body deserializes to null and so
            // reads as false, while "[]" reads as true.
            return result != null;
        }

        private static string WishListUrl(Guid wishListId)
        {
            return WishListsUrl + "/" + wishListId;
        }
    }
}
