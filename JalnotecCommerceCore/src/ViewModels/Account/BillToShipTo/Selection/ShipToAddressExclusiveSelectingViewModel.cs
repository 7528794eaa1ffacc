/*
 * Gives the ship-to picker a second view-model type that adds no members. Loading, searching, the
 * one-time address and closing all come from ShipToAddressSelectingViewModel.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Navigation;

    /// <summary>
    /// The ship-to picker shown on a screen of its own, over checkout (Android). It behaves exactly
    /// like ShipToAddressSelectingViewModel; only the presentation differs.
    /// </summary>
    public class ShipToAddressExclusiveSelectingViewModel : ShipToAddressSelectingViewModel
    {
        /// <summary>
        /// Takes the same services as its base and passes them on unchanged, since it has no state
        /// of its own to set up.
        /// </summary>
        public ShipToAddressExclusiveSelectingViewModel(
            IAddressService addressService,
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
            : base(addressService, websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }
    }
}
