namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of the user's saved cards.
    /// </summary>
    public class AccountPaymentProfileCollection
    {
        public IList<AccountPaymentProfile> AccountPaymentProfiles { get; set; }

        public Pagination Pagination { get; set; }
    }
}
