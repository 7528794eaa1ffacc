namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;

    /// <summary>
    /// The signed-in (or anonymous) user's carts: the current cart, saved orders, checkout and
    /// promotions.
    /// </summary>
    public interface ICartService
    {
        /// <summary>Whether the current cart has no lines; set by GetCurrentCart and by callers after adding lines.</summary>
        bool IsCartEmpty { get; set; }

        event PropertyChangedEventHandler IsCartEmptyPropertyChanged;

        /// <summary>The current cart; the flags ask for its lines, cost codes, shipping, tax, carriers and payment options.</summary>
        Task<Cart> GetCurrentCart(bool getCartLines = false, bool getCostCodes = false, bool getShipping = false, bool getTax = false, bool getCarriers = false, bool getPaymentOptions = false);

        /// <summary>A cart by id (a saved order, a quote's cart...) with the parts named in Expand.</summary>
        Task<Cart> GetCart(CartDetailQueryParameters parameters);

        /// <summary>A page of the user's carts, e.g. Status "Saved" for saved orders.</summary>
        Task<CartCollectionModel> GetCarts(CartQueryParameters parameters);

        /// <summary>Lines of the current cart.</summary>
        Task<CartLineCollectionModel> GetCartLines();

        /// <summary>
        /// Saves the cart's fields (PO number, notes, carrier, ship via, ship-to, payment...). The
        /// Status drives what happens: "Submitted" or "AwaitingApproval" places the order (the
        /// answer carries OrderNumber and the user gets a new empty cart), "Saved" keeps the current
        /// cart as a saved order, "Requisition" sends its lines for approval, and "Cart" on a saved
        /// order puts its lines back into the current cart. Null when the server refuses (e.g. the
        /// card is declined).
        /// </summary>
        Task<Cart> UpdateCart(Cart cart);

        /// <summary>Deletes a saved order; for the current cart, removes all its lines.</summary>
        Task<bool> DeleteCart(string cartId);

        /// <summary>Promotions applied to the current cart.</summary>
        Task<PromotionCollectionModel> GetCurrentCartPromotions();

        /// <summary>Applies a promotion code to the current cart; null when the code does not apply.</summary>
        Task<Promotion> ApplyPromotion(string promotionCode);

        Task<bool> RemovePromotion(string promotionId);

        /// <summary>Adds every line of a wish list to the current cart; the answer holds the lines added.</summary>
        Task<CartLineCollectionModel> AddWishListToCart(Guid wishListId);
    }
}
