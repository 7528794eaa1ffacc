namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// A sales rep's quote made from the cart for another user.
    /// </summary>
    public class SalesRepRequesteAQuoteParameters : RequesteAQuoteParameters
    {
        /// <summary>The user the quote is for (CatalogTypeDto.Id).</summary>
        public string UserId { get; set; }
    }
}
