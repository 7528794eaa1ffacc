/*
 * Sets up the base catalog selection screen with a title and a source of items; the list,
 * selection and return of the choice all happen in CatalogTypeSelectingViewModelBase. The only
 * item source is the quote service's user list.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Selection;
    using MvvmCross.Navigation;

    /// <summary>
    /// Picks the user a sales rep makes a quote for, from the users assigned to the rep.
    /// </summary>
    public class UserSelectingViewModel : CatalogTypeSelectingViewModelBase
    {
        public UserSelectingViewModel(
            IQuoteService quoteService,
            ISessionService sessionService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
            : base(quoteService, sessionService, websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }

        protected override void ReloadLocalization()
        {
            // The title is set before the base class reloads its own localized text.
            this.Title = LocalizationConstants.Keyword.SelectUser.Localized();

            base.ReloadLocalization();
        }

        protected override Task<List<CatalogTypeDto>> GetItemsAsync()
        {
            // The service task is returned without await, so a fault reaches the base class's
            // caller unchanged.
            return this.quoteService.GetUsers();
        }
    }
}
