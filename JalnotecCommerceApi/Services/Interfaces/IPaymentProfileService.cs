namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;

    /// <summary>
    /// Cards saved by the signed-in user.
    /// </summary>
    public interface IPaymentProfileService
    {
        Task<AccountPaymentProfileCollection> GetPaymentProfiles(PaymentProfileQueryParameters parameters);

        /// <summary>Saves a new card (CardNumber is the token from the card entry form); null on failure.</summary>
        Task<AccountPaymentProfile> AddPaymentProfile(AccountPaymentProfile paymentProfile);

        /// <summary>Saves holder name, expiry, address and the default flag; null on failure.</summary>
        Task<AccountPaymentProfile> UpdatePaymentProfile(AccountPaymentProfile paymentProfile);

        Task<bool> DeletePaymentProfile(string paymentProfileId);
    }
}
