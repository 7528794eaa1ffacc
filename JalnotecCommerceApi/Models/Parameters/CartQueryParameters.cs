namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Query for a page of the user's carts, e.g. Status "Saved" for saved orders.
    /// </summary>
    public class CartQueryParameters
    {
        public string Status { get; set; }

        public int? Page { get; set; }

        public int? PageSize { get; set; }

        /// <summary>Sort value of a CartSortOrder, e.g. "OrderDate DESC".</summary>
        public string Sort { get; set; }
    }
}
