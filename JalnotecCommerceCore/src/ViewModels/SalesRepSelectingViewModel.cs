/*
 * A selection list of sales reps, built on the shared catalog-type selecting base. It sets its own
 * title and fills the items from the quote service's sales rep list. Everything else about picking
 * comes from CatalogTypeSelectingViewModelBase.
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
    /// Picks a sales rep, for filtering quotes by the rep they belong to.
    /// </summary>
    public class SalesRepSelectingViewModel : CatalogTypeSelectingViewModelBase
    {
        /// <summary>
        /// The quote service is only passed on here. GetItemsAsync reads it back through the
        /// inherited quoteService member.
        /// </summary>
        public SalesRepSelectingViewModel(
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
            // Sets the title first, then lets the base do its own localization.
            this.Title = LocalizationConstants.Keyword.SelectSalesRep.Localized();

            base.ReloadLocalization();
        }

        protected override Task<List<CatalogTypeDto>> GetItemsAsync()
        {
            // Returns the service's task without awaiting it, so any fault from GetSalesReps
            // travels inside that task.
            return this.quoteService.GetSalesReps();
        }
    }
}
