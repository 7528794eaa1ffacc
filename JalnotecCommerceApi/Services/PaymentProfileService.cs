/*
 * Manages the current account's saved payment profiles at one URL. Reads go through
 * GetAsyncWithCachedResponse with optional paging. Each add, update or delete calls
 * InvalidateCache once its request returns. If a request throws, InvalidateCache is skipped.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Saved cards over /api/v1/accounts/current/paymentprofiles.
    /// </summary>
    public class PaymentProfileService : ServiceBase, IPaymentProfileService
    {
        private const string PaymentProfilesUrl = "/api/v1/accounts/current/paymentprofiles";

        public PaymentProfileService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<AccountPaymentProfileCollection> GetPaymentProfiles(PaymentProfileQueryParameters parameters)
        {
            var query = new List<string>();
            // page and pageSize are added only when set, and their values are appended without
            // escaping.
            if (parameters?.Page != null)
            {
                query.Add("page=" + parameters.Page);
            }

            if (parameters?.PageSize != null)
            {
                query.Add("pageSize=" + parameters.PageSize);
            }

            return GetAsyncWithCachedResponse<AccountPaymentProfileCollection>(PaymentProfilesUrl + (query.Count == 0 ? string.Empty : "?" + string.Join("&", query)));
        }

        public async Task<AccountPaymentProfile> AddPaymentProfile(AccountPaymentProfile paymentProfile)
        {
            // A null profile is passed on as is; there is no guard here.
            var result = await PostAsyncNoCache<AccountPaymentProfile>(PaymentProfilesUrl, paymentProfile);
            InvalidateCache();
            return result;
        }

        public async Task<AccountPaymentProfile> UpdatePaymentProfile(AccountPaymentProfile paymentProfile)
        {
            // Only a null Id is rejected here; an empty Id still reaches the PATCH call.
            if (paymentProfile?.Id == null)
            {
                return null;
            }

            // The profile id is escaped as a path segment under the collection URL.
            var result = await PatchAsyncNoCache<AccountPaymentProfile>($"{PaymentProfilesUrl}/{Uri.EscapeDataString(paymentProfile.Id)}", paymentProfile);
            InvalidateCache();
            return result;
        }

        public async Task<bool> DeletePaymentProfile(string paymentProfileId)
        {
            if (string.IsNullOrEmpty(paymentProfileId))
            {
                return false;
            }

            // The result of DeleteAsyncNoCache is returned after the cache is invalidated, whether
            // the delete succeeded or not.
            var deleted = await DeleteAsyncNoCache($"{PaymentProfilesUrl}/{Uri.EscapeDataString(paymentProfileId)}");
            InvalidateCache();
            return deleted;
        }
    }
}
