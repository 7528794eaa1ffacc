/*
 * Supplies the bill-to side of the shared address picker. The base class calls GetAddressesAsync
 * for the first page, each search and each later page, and calls IsCurrentAddress for every
 * address it turns into a row, to mark it as selected.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Navigation;

    /// <summary>
    /// Picks the bill-to (customer account) to buy for, from those the signed-in user may use.
    /// Closes with the chosen BillTo as the selection.
    /// </summary>
    public class BillToAddressSelectingViewModel : AddressSelectingViewModelBase
    {
        public BillToAddressSelectingViewModel(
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

        /// <summary>
        /// Sent with the view-screen event that the base tracks each time the view appears.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameChangeCustomer;

        protected override void ReloadLocalization()
        {
            // Title is set before the base call because the base copies Title into the search
            // bar's title.
            this.Title = LocalizationConstants.Keyword.SelectBillingAddress.Localized();

            base.ReloadLocalization();
        }

        protected override async Task<Tuple<IList<Address>, Pagination>> GetAddressesAsync(string filter, int page, int pageSize)
        {
            var result = await this.addressService.GetBillTos(filter, page, pageSize);
            // A missing response or list gives null, which the base treats as a failed read: it
            // shows the offline message or the data error popup and keeps the list as it was.
            if (result?.BillTos == null)
            {
                return null;
            }

            // Bill-tos are cast to Address for the shared list, and their pagination is handed to
            // the base's paging.
            return new Tuple<IList<Address>, Pagination>(result.BillTos.Cast<Address>().ToList(), result.Pagination);
        }

        protected override bool IsCurrentAddress(Address address)
        {
            // Rows match by Id, not by reference. If the parameter has no BillTo, no row is
            // marked.
            return address is BillTo billTo && this.parameter?.BillTo is BillTo currentBillTo && billTo.Id == currentBillTo.Id;
        }
    }
}
