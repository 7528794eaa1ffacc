/*
 * Adds ship-tos of one bill-to and an optional one-time address to the shared address picker.
 * Initialize builds the one-time row from the parameter before the base loads, so LeadingItems can
 * place it after the search bar each time the rows are rebuilt. Tapping that row builds a
 * OneTimeAddressForm and shows its cells in place of the list. Continue validates the form and
 * closes the screen with the address it builds. Cancel first hides the form and closes the screen
 * only from the list.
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
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Picks a ship-to of the parameter's bill-to. When the parameter allows it, the list starts
    /// with a one-time address: tapping it opens a form for an address used for this order only,
    /// which closes the screen with a new, unsaved ShipTo and IsOneTimeAddress set.
    /// </summary>
    public class ShipToAddressSelectingViewModel : AddressSelectingViewModelBase
    {
        /// <summary>
        /// Null unless the parameter allows a one-time address; LeadingItems yields the row only
        /// when it is set.
        /// </summary>
        private OptionalAddressViewModel oneTimeAddressViewModel;
        /// <summary>
        /// Replaced each time the one-time row is tapped; SaveOneTimeAddress reads it back.
        /// </summary>
        private OneTimeAddressForm oneTimeAddressForm;
        private ListViewGroupViewModel oneTimeAddressSections;
        /// <summary>
        /// Read by Cancel to choose between going back to the list and closing the screen.
        /// </summary>
        private bool isOneTimeAddressFormVisible;

        /// <summary>
        /// Both commands are created on first read and then reused, so the one-time row and the
        /// Continue button keep the same instances.
        /// </summary>
        private MvxAsyncCommand editOneTimeAddressCommand;
        private MvxCommand saveOneTimeAddressCommand;

        public ShipToAddressSelectingViewModel(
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

        #region Properties

        /// <summary>
        /// The one-time address row; null when the parameter does not allow one.
        /// </summary>
        public OptionalAddressViewModel OneTimeAddressViewModel
        {
            get => this.oneTimeAddressViewModel;
            set
            {
                this.oneTimeAddressViewModel = value;
                this.RaisePropertyChanged(() => this.OneTimeAddressViewModel);
            }
        }

        /// <summary>
        /// The one-time address form: its fields, then the button that uses the address.
        /// </summary>
        public ListViewGroupViewModel OneTimeAddressSections
        {
            get => this.oneTimeAddressSections;
            set
            {
                this.oneTimeAddressSections = value;
                this.RaisePropertyChanged(() => this.OneTimeAddressSections);
            }
        }

        /// <summary>
        /// True while the form is shown in place of the list.
        /// </summary>
        public bool IsOneTimeAddressFormVisible
        {
            get => this.isOneTimeAddressFormVisible;
            set
            {
                this.isOneTimeAddressFormVisible = value;
                this.RaisePropertyChanged(() => this.IsOneTimeAddressFormVisible);
            }
        }

        public MvxAsyncCommand EditOneTimeAddressCommand
        {
            get
            {
                this.editOneTimeAddressCommand = this.editOneTimeAddressCommand ?? new MvxAsyncCommand(this.EditOneTimeAddressAsync);
                return this.editOneTimeAddressCommand;
            }
        }

        public MvxCommand SaveOneTimeAddressCommand
        {
            get
            {
                this.saveOneTimeAddressCommand = this.saveOneTimeAddressCommand ?? new MvxCommand(this.SaveOneTimeAddress);
                return this.saveOneTimeAddressCommand;
            }
        }

        /// <summary>
        /// The same screen name as the bill-to picker; the base sends it in the view-screen event.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameChangeCustomer;

        protected override IEnumerable<object> LeadingItems
        {
            get
            {
                // Yields nothing when there is no one-time row, so the addresses then follow the
                // search bar directly.
                if (this.OneTimeAddressViewModel != null)
                {
                    yield return this.OneTimeAddressViewModel;
                }
            }
        }

        #endregion

        public override async Task Initialize()
        {
            // Built before base.Initialize because that call loads the first page and rebuilds the
            // rows through LeadingItems; a row made later would only show at the next rebuild.
            if (this.parameter != null && this.parameter.AllowOneTimeAddress)
            {
                this.OneTimeAddressViewModel = new OptionalAddressViewModel
                {
                    Address = this.parameter.OneTimeAddress,
                    Hint = LocalizationConstants.Keyword.OneTimeShippingAddress.Localized(),
                    HasAction = true,
                    // Marked like a selected row when the one-time address is the current choice.
                    IsTitleHighlighted = this.parameter.OneTimeAddress != null,
                    ActionLink = this.EditOneTimeAddressCommand
                };
            }

            await base.Initialize();
        }

        protected override void ReloadLocalization()
        {
            // Set before the base call, which copies Title into the search bar.
            this.Title = LocalizationConstants.Keyword.SelectShippingAddress.Localized();

            base.ReloadLocalization();
        }

        /// <summary>
        /// While the form is shown, cancelling goes back to the list instead of closing.
        /// </summary>
        protected override void Cancel()
        {
            if (this.IsOneTimeAddressFormVisible)
            {
                this.IsOneTimeAddressFormVisible = false;
                return;
            }

            base.Cancel();
        }

        protected override async Task<Tuple<IList<Address>, Pagination>> GetAddressesAsync(string filter, int page, int pageSize)
        {
            // A one-time bill-to has no ship-tos of its own.
            if (!(this.parameter?.BillTo is BillTo billTo) || string.IsNullOrEmpty(billTo.Id))
            {
                // Returns an empty list with no pagination rather than null, so the base shows no
                // addresses and no error popup. For example, a bill-to with an empty Id gets only
                // the search bar and the one-time row.
                return new Tuple<IList<Address>, Pagination>(new List<Address>(), null);
            }

            // Uses the bill-to's Id with the search text, page and page size the base passes in.
            var result = await this.addressService.GetShipTos(billTo.Id, filter, page, pageSize);
            if (result?.ShipTos == null)
            {
                // Null tells the base the read failed, so it shows the offline message or the
                // error popup and keeps the list.
                return null;
            }

            return new Tuple<IList<Address>, Pagination>(result.ShipTos.Cast<Address>().ToList(), result.Pagination);
        }

        /// <summary>
        /// A one-time ship-to is new and has no id, so it never matches a saved one.
        /// </summary>
        protected override bool IsCurrentAddress(Address address)
        {
            // For example, a current ShipTo with IsNew set marks no row, even if its Id equals
            // that of a listed one.
            return address is ShipTo shipTo && this.parameter?.ShipTo is ShipTo currentShipTo && !currentShipTo.IsNew && shipTo.Id == currentShipTo.Id;
        }

        /// <summary>
        /// The form starts from the one-time address entered before, if any.
        /// </summary>
        private async Task EditOneTimeAddressAsync()
        {
            // Each tap makes a fresh form filled from the parameter's OneTimeAddress, so values
            // typed into an earlier form and then cancelled are dropped.
            this.oneTimeAddressForm = new OneTimeAddressForm(OneTimeAddressType.Shipping);
            // LoadAsync must finish before the sections are built, because Cells is empty until it
            // has run.
            await this.oneTimeAddressForm.LoadAsync(this.websiteService, this.parameter?.OneTimeAddress);

            this.OneTimeAddressSections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel
                    {
                        GroupTitle = LocalizationConstants.Keyword.OneTimeShippingAddress.Localized().ToUpper(),
                        Cells = new MvxObservableCollection<object>(this.oneTimeAddressForm.Cells)
                    },
                    new CellGroupViewModel
                    {
                        Cells = new MvxObservableCollection<object>
                        {
                            new ListViewButtonViewModel
                            {
                                TestLabel = "UseOneTimeAddress",
                                ButtonText = LocalizationConstants.Keyword.Continue.Localized(),
                                ButtonCommand = this.SaveOneTimeAddressCommand
                            }
                        }
                    }
                }
            };

            // Shown only after the sections are set, so the form never appears without its cells.
            this.IsOneTimeAddressFormVisible = true;
        }

        private void SaveOneTimeAddress()
        {
            // The form is null if Continue runs before it was built. Validate marks each failing
            // field so the user sees what blocks the address.
            if (this.oneTimeAddressForm == null || !this.oneTimeAddressForm.Validate())
            {
                return;
            }

            // ToAddress gives a new ShipTo with IsNew set; IsOneTimeAddress tells the caller the
            // address was typed for this order and not picked from the list.
            this.navigationService.Close(this, new AddressSelectingResult
            {
                Selection = this.oneTimeAddressForm.ToAddress(),
                IsOneTimeAddress = true
            });
        }
    }
}
