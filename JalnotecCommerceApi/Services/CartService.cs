/*
 * Reads and changes carts through the base class's request helpers, and builds urls with small
 * local query helpers rather than CatalogQueryString. Current-cart reads, cart updates and
 * wish-list adds can set IsCartEmpty, which raises IsCartEmptyPropertyChanged only when the value
 * flips. Each change request calls InvalidateCache once it returns without throwing.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Carts over /api/v1/carts. Every change drops the cached GETs, so no stale cart is shown.
    /// </summary>
    public class CartService : ServiceBase, ICartService
    {
        private const string CartsUrl = "/api/v1/carts";
        private const string CurrentCartUrl = "/api/v1/carts/current";

        /// <summary>
        /// Starts true, so no change event fires until a read or change reports lines.
        /// </summary>
        private bool isCartEmpty = true;

        public CartService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public event PropertyChangedEventHandler IsCartEmptyPropertyChanged;

        public bool IsCartEmpty
        {
            get => isCartEmpty;
            set
            {
                // Assigning the same value is a no-op, so subscribers never get a repeat
                // notification.
                if (isCartEmpty == value)
                {
                    return;
                }

                isCartEmpty = value;
                IsCartEmptyPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsCartEmpty)));
            }
        }

        public async Task<Cart> GetCurrentCart(bool getCartLines = false, bool getCostCodes = false, bool getShipping = false, bool getTax = false, bool getCarriers = false, bool getPaymentOptions = false)
        {
            // Expansions are added in a fixed order, so the same flags always produce the same
            // url. For example, getCartLines and getTax give "?expand=cartlines%2Ctax", with the
            // comma escaped.
            var expand = new List<string>();
            if (getCartLines)
            {
                expand.Add("cartlines");
            }

            if (getCostCodes)
            {
                expand.Add("costcodes");
            }

            if (getShipping)
            {
                expand.Add("shipping");
            }

            if (getTax)
            {
                expand.Add("tax");
            }

            if (getCarriers)
            {
                expand.Add("carriers");
            }

            if (getPaymentOptions)
            {
                expand.Add("paymentoptions");
            }

            var cart = await GetAsyncWithCachedResponse<Cart>(CurrentCartUrl + ExpandQuery(expand));
            // A null cart leaves IsCartEmpty unchanged.
            if (cart != null)
            {
                IsCartEmpty = cart.LineCount == 0;
            }

            return cart;
        }

        public Task<Cart> GetCart(CartDetailQueryParameters parameters)
        {
            if (parameters == null)
            {
                return Task.FromResult<Cart>(null);
            }

            // parameters.Expand goes through ExpandQuery, so a null or empty list adds nothing to
            // the url.
            return GetAsyncWithCachedResponse<Cart>($"{CartsUrl}/{parameters.CartId}{ExpandQuery(parameters.Expand)}");
        }

        public Task<CartCollectionModel> GetCarts(CartQueryParameters parameters)
        {
            var query = new List<string>();
            if (parameters != null)
            {
                // Null Page or PageSize become null through ?.ToString, and Add leaves them out,
                // so only the values given are sent.
                Add(query, "status", parameters.Status);
                Add(query, "page", parameters.Page?.ToString());
                Add(query, "pageSize", parameters.PageSize?.ToString());
                Add(query, "sort", parameters.Sort);
            }

            // With null parameters, or with all values empty, the url is the bare "/api/v1/carts".
            return GetAsyncWithCachedResponse<CartCollectionModel>(CartsUrl + ToQuery(query));
        }

        public Task<CartLineCollectionModel> GetCartLines()
        {
            return GetAsyncWithCachedResponse<CartLineCollectionModel>(CurrentCartUrl + "/cartlines");
        }

        public async Task<Cart> UpdateCart(Cart cart)
        {
            if (cart == null)
            {
                return null;
            }

            var result = await PatchAsyncNoCache<Cart>(CartUrl(cart.Id), cart);
            InvalidateCache();
            // Only a result whose Status equals the CartStatus.Cart name updates the flag; results
            // in any other status leave it unchanged.
            if (result != null && result.Status == CartStatus.Cart.ToString())
            {
                IsCartEmpty = result.LineCount == 0;
            }

            return result;
        }

        public async Task<bool> DeleteCart(string cartId)
        {
            // A null or empty id targets the current cart through CartUrl.
            var deleted = await DeleteAsyncNoCache(CartUrl(cartId));
            InvalidateCache();
            return deleted;
        }

        public Task<PromotionCollectionModel> GetCurrentCartPromotions()
        {
            return GetAsyncWithCachedResponse<PromotionCollectionModel>(CurrentCartUrl + "/promotions");
        }

        public async Task<Promotion> ApplyPromotion(string promotionCode)
        {
            if (string.IsNullOrWhiteSpace(promotionCode))
            {
                return null;
            }

            // The code is trimmed and sent in an anonymous body whose property is named
            // promotionCode.
            var promotion = await PostAsyncNoCache<Promotion>(CurrentCartUrl + "/promotions", new { promotionCode = promotionCode.Trim() });
            InvalidateCache();
            return promotion;
        }

        public async Task<bool> RemovePromotion(string promotionId)
        {
            // A null id becomes empty, so the url then ends in "/promotions/".
            var removed = await DeleteAsyncNoCache($"{CurrentCartUrl}/promotions/{Uri.EscapeDataString(promotionId ?? string.Empty)}");
            InvalidateCache();
            return removed;
        }

        public async Task<CartLineCollectionModel> AddWishListToCart(Guid wishListId)
        {
            // Posts no body; the wish list id travels only in the path.
            var result = await PostAsyncNoCache<CartLineCollectionModel>($"{CurrentCartUrl}/wishlists/{wishListId}", null);
            InvalidateCache();
            // Only a non-empty result sets the flag, and only to false. An empty or null result
            // leaves it as is.
            if (result?.CartLines != null && result.CartLines.Count > 0)
            {
                IsCartEmpty = false;
            }

            return result;
        }

        private static string CartUrl(string cartId)
        {
            // Any other id is escaped into a single path segment. For example, "a/b" gives
            // "/api/v1/carts/a%2Fb".
            return string.IsNullOrEmpty(cartId) ? CurrentCartUrl : $"{CartsUrl}/{Uri.EscapeDataString(cartId)}";
        }

        private static string ExpandQuery(IList<string> expand)
        {
            return expand == null || expand.Count == 0 ? string.Empty : "?expand=" + Uri.EscapeDataString(string.Join(",", expand));
        }

        /// <summary>
        /// Skips null or empty values, so optional filters never appear as a bare "name=".
        /// </summary>
        private static void Add(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                query.Add(name + "=" + Uri.EscapeDataString(value));
            }
        }

        private static string ToQuery(List<string> query)
        {
            return query.Count == 0 ? string.Empty : "?" + string.Join("&", query);
        }
    }
}
