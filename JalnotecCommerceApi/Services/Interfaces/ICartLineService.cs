namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Adds, changes and removes lines of the current cart, and tells when adding is slow.
    /// </summary>
    public interface ICartLineService
    {
        /// <summary>Add requests still waiting for the server.</summary>
        int AddToCartRequestsCount { get; }

        /// <summary>True while an add request has waited longer than a few seconds.</summary>
        bool IsAddingToCartSlow { get; }

        event EventHandler OnIsAddingToCartSlowChange;

        /// <summary>The added (or merged) line; null on failure or when cancelled.</summary>
        Task<CartLine> AddCartLine(AddCartLine addCartLine);

        /// <summary>The lines added; null on failure or when cancelled.</summary>
        Task<List<CartLine>> AddCartLineCollection(IList<AddCartLine> addCartLines);

        /// <summary>Saves quantity, unit of measure and notes of a line; null on failure.</summary>
        Task<CartLine> UpdateCartLine(CartLine cartLine);

        Task<bool> DeleteCartLine(CartLine cartLine);

        /// <summary>Stops waiting for every pending add request (their calls answer null).</summary>
        void CancelAllAddCartLineTasks();
    }
}
