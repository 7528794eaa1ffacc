namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Query for a page of the user's saved cards.
    /// </summary>
    public class PaymentProfileQueryParameters
    {
        public int? Page { get; set; }

        public int? PageSize { get; set; }
    }
}
