namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System;
    using System.Collections.Generic;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// A wish list (a "list" in the app): the user's own, or one another user shared with them.
    /// </summary>
    public class WishList
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>Another user's list shared with the current user.</summary>
        public bool IsSharedList { get; set; }

        /// <summary>"Private", "IndividualUsers" or "AllCustomerUsers".</summary>
        public string ShareOption { get; set; }

        public string SharedByDisplayName { get; set; }

        /// <summary>How many users the owner shared the list with.</summary>
        public int WishListSharesCount { get; set; }

        /// <summary>Users the list is shared with may change its lines.</summary>
        public bool AllowEditingBySharedWithUsers { get; set; }

        public int WishListLinesCount { get; set; }

        /// <summary>Every line can go to the cart.</summary>
        public bool CanAddAllToCart { get; set; }

        public DateTimeOffset CreatedOn { get; set; }

        public DateTimeOffset UpdatedOn { get; set; }

        public string UpdatedByDisplayName { get; set; }

        public List<WishListLine> WishListLineCollection { get; set; }
    }
}
