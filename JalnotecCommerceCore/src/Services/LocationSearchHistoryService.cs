namespace Jalnotec.Commerce.Core.Services
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;

    /// <summary>
    /// Location searches of the dealer and VMI finders, kept apart from the product search history
    /// under their own key, and clearable from the finder screens.
    /// </summary>
    public class LocationSearchHistoryService : SearchHistoryService, ILocationSearchHistoryService
    {
        private const string LocationSearchQueryHistoryKey = "LocationSearchQueryHistory";

        public LocationSearchHistoryService(ILocalStorageService localStorageService)
            : base(localStorageService)
        {
        }

        protected override string StorageKey => LocationSearchQueryHistoryKey;

        public Task ClearHistory()
        {
            this.localStorageService.Remove(this.StorageKey);
            return Task.CompletedTask;
        }
    }
}
