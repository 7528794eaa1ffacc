/*
 * Fetches the signed-in shopper's account from the fixed current-account URL through ServiceBase's
 * GetAsyncWithCachedResponse, so GetCurrentAccountAsync only supplies that URL and the Account
 * type.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    public class AccountService : ServiceBase, IAccountService
    {
        private const string CurrentAccountUrl = "/api/v1/accounts/current";

        public AccountService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public Task<Account> GetCurrentAccountAsync()
        {
            return GetAsyncWithCachedResponse<Account>(CurrentAccountUrl);
        }
    }
}
