/*
 * Builds the billing and shipping step of checkout as a grouped list of cells and keeps the cart
 * in step with what the user picks there. Initialize loads the will-call flag, cart and customer
 * settings, and two site messages, and takes the ship-to from the session before SetupDataSource
 * builds the groups, because the build reads all of these. A ship layout (carrier, service,
 * ship-to, optional delivery date) or a pick-up layout (warehouse, pick-up date) is chosen from
 * the session's fulfillment method. The carrier, service and date setters write into the inherited
 * cart, and the carrier and service setters also patch it through the checkout view model. The
 * Change commands pulse flags so the view opens its pickers, and UpdateIsRequiredDataEntered
 * decides whether the step is complete.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout.BillingAndShipping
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
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.Validators;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.Navigation.EventArguments;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Uses the cart, checkoutViewModel, Sections, IsRequiredDataEntered, ShouldClearFocus and the
    /// injected services from the base section class; this class only fills and reads them.
    /// </summary>
    public class CheckoutSectionBillingShippingViewModel : CheckoutSectionViewModel
    {
        /// <summary>
        /// Set in Initialize; when false, the ship layout is used whatever fulfillment method the
        /// session holds.
        /// </summary>
        private bool hasWillCall;
        private bool allowOneTimeAddresses;
        /// <summary>
        /// Starts as the session's ShipTo and is replaced by the address picker; UpdateCart casts
        /// it with "as ShipTo", so an Address of another type reaches the cart as null.
        /// </summary>
        private Address shippingAddress;
        /// <summary>
        /// Passed back to the picker so it can show the one-time address the user chose earlier.
        /// </summary>
        private bool oneTimeShippingSelected;
        private readonly ISessionService sessionService;
        private readonly IAddressService addressService;
        private readonly IMapService mapService;

        private CartSettings cartSettings;

        /// <summary>
        /// Decides which cart field RequestDate writes; SetupDataSource sets it before
        /// SetupRequestPickUpDateItem, which reads it to decide on validation.
        /// </summary>
        private RequestDateType requestDateType;
        private string requestDeliveryDateInformation;
        private string requestPickUpDateInformation;

        private DefaultSubtitleCellViewModel shippingCarrierItem;
        private DefaultSubtitleCellViewModel shippingMethodItem;
        /// <summary>
        /// One cell serves both the delivery date and the pick-up date; RequestDate writes its
        /// displayed value.
        /// </summary>
        protected DefaultSubtitleCellViewModel requestPickUpDateItem;
        private string orderNotesValue;

        public string OrderNotesValue
        {
            get => this.orderNotesValue;
            set
            {
                this.orderNotesValue = value;
                this.RaisePropertyChanged(() => this.OrderNotesValue);
            }
        }

        /// <summary>
        /// Copied from the cart by SetupCarrierAndMethodOptions; ChangeCarrier does nothing while
        /// it is null or empty.
        /// </summary>
        public List<CarrierDto> Carriers;
        /// <summary>
        /// The services of the selected carrier, replaced only when UpdateCurrentShipVias picks a
        /// new service.
        /// </summary>
        public List<ShipViaDto> ShipVias;

        private ShipViaDto selectedShipVia;
        private CarrierDto selectedCarrier;
        private DateTimeOffset? requestDate;
        private bool shouldPresentCarrierOptions;
        private bool shouldPresentMethodOptions;
        private bool shouldPresentPickUpDateOptions;
        private DateTime? maximumDeliveryDate;

        /// <summary>
        /// Has no equality check, so every assignment, including the ones made by
        /// UpdateCurrentShipVias, updates the cell and the cart and calls PatchCart.
        /// </summary>
        public ShipViaDto SelectedShipVia
        {
            get => this.selectedShipVia;
            set
            {
                this.selectedShipVia = value;
                if (this.shippingMethodItem != null)
                {
                    this.shippingMethodItem.Value = this.selectedShipVia?.Description;
                }

                if (this.cart != null)
                {
                    this.cart.ShipVia = this.selectedShipVia;
                }

                this.checkoutViewModel.PatchCart(this.cart);
            }
        }

        public CarrierDto SelectedCarrier
        {
            get => this.selectedCarrier;
            set
            {
                // Assigning the carrier already selected returns early with no patch; a null value
                // is not caught here.
                if (this.selectedCarrier != null && this.selectedCarrier == value)
                {
                    return;
                }

                this.selectedCarrier = value;
                if (this.shippingCarrierItem != null)
                {
                    this.shippingCarrierItem.Value = this.selectedCarrier.Description;
                }

                // Runs before the cart is written so the cart gets a service for the new carrier;
                // if it picks a new service, that setter patches too, so one carrier change can
                // call PatchCart twice.
                this.UpdateCurrentShipVias();

                if (this.cart != null)
                {
                    this.cart.Carrier = this.selectedCarrier;
                    this.cart.ShipVia = this.selectedShipVia;
                }

                this.checkoutViewModel.PatchCart(this.cart);
            }
        }

        /// <summary>
        /// Writes only the cart field that matches requestDateType; while the type is None, neither
        /// date field is set, but the cell still shows the date.
        /// </summary>
        public DateTimeOffset? RequestDate
        {
            get => this.requestDate;
            set
            {
                this.requestDate = value;

                if (this.cart != null)
                {
                    if (this.requestDate != null)
                    {
                        var date = (DateTimeOffset)this.requestDate;

                        if (this.requestDateType == RequestDateType.PickUp)
                        {
                            this.cart.RequestedPickUpDate = date.ToString();
                        }
                        else if (this.requestDateType == RequestDateType.Delivery)
                        {
                            this.cart.RequestedDeliveryDate = date.ToString();
                        }

                        // The cell shows the local time in CoreConstants.DateFormatString, while
                        // the cart gets the default ToString form of the original offset.
                        var localDate = date.ToLocalTime().ToString(CoreConstants.DateFormatString);
                        this.requestPickUpDateItem.Value = localDate;
                    }
                    else
                    {
                        // Clearing the date clears both cart fields whatever the type and shows
                        // the "select date" prompt again.
                        this.cart.RequestedDeliveryDate = null;
                        this.cart.RequestedPickUpDate = null;
                        this.requestPickUpDateItem.Value = LocalizationConstants.Keyword.SelectDate.Localized();
                    }
                }
            }
        }

        /// <summary>
        /// This and the next two flags are pulsed (set true, then false) by the Change methods, so
        /// each tap raises a change to true for the view to act on.
        /// </summary>
        public bool ShouldPresentCarrierOptions
        {
            get => this.shouldPresentCarrierOptions;
            set
            {
                this.shouldPresentCarrierOptions = value;
                this.RaisePropertyChanged(() => this.ShouldPresentCarrierOptions);
            }
        }

        public bool ShouldPresentMethodOptions
        {
            get => this.shouldPresentMethodOptions;
            set
            {
                this.shouldPresentMethodOptions = value;
                this.RaisePropertyChanged(() => this.ShouldPresentMethodOptions);
            }
        }

        public bool ShouldPresentPickUpDateOptions
        {
            get => this.shouldPresentPickUpDateOptions;
            set
            {
                this.shouldPresentPickUpDateOptions = value;
                this.RaisePropertyChanged(() => this.ShouldPresentPickUpDateOptions);
            }
        }

        /// <summary>
        /// Set only on the ship path when delivery dates are allowed and MaximumDeliveryPeriod is
        /// above zero; for example, a period of 14 gives the current local time plus 14 days.
        /// </summary>
        public DateTime? MaximumDeliveryDate
        {
            get => this.maximumDeliveryDate;
            set
            {
                this.maximumDeliveryDate = value;
                this.RaisePropertyChanged(() => this.MaximumDeliveryDate);
            }
        }

        public CheckoutSectionBillingShippingViewModel(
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
            ISessionService sessionService,
            IAddressService addressService,
            ISettingsService settingsService,
            IMapService mapService) : base(
            websiteService,
            appConfigurationService,
            trackingService,
            clientService,
            deviceService,
            networkService,
            platformService,
            navigationService,
            cartLineService,
            localStorageService,
            settingsService)
        {
            this.sessionService = sessionService;
            this.addressService = addressService;
            this.mapService = mapService;
        }

        /// <summary>
        /// The order matters: settings, site messages and the session ship-to must be loaded before
        /// SetupDataSource, which reads them while it builds the cells.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            this.hasWillCall = await this.appConfigurationService.HasWillCall();

            var settings = await this.settingsService.GetSettingsAsync();
            this.cartSettings = settings?.SettingsCollection?.CartSettings;

            // With no customer settings, one-time addresses are turned off, so the picker does not
            // offer them.
            if (settings?.SettingsCollection?.CustomerSettings != null)
            {
                this.allowOneTimeAddresses = settings.SettingsCollection.CustomerSettings.AllowOneTimeAddresses;
            }
            else
            {
                this.allowOneTimeAddresses = false;
            }

            await this.LoadSiteMessages();

            var currentSession = this.sessionService.CurrentSession;
            this.shippingAddress = currentSession?.ShipTo;

            this.SetupDataSource();
        }

        /// <summary>
        /// Runs after the base update and copies the current carrier, service, ship-to and notes
        /// into the cart; it writes nothing while the cart is null.
        /// </summary>
        public override void UpdateCart()
        {
            base.UpdateCart();
            if (this.cart != null)
            {
                this.cart.Carrier = this.selectedCarrier;
                this.cart.ShipVia = this.selectedShipVia;
                this.cart.ShipTo = this.shippingAddress as ShipTo;
                this.cart.Notes = this.orderNotesValue;
            }
        }

        /// <summary>
        /// Fetches the pick-up and delivery info texts by name, each with its default;
        /// ReloadLocalization calls it again when the language changes.
        /// </summary>
        private async Task LoadSiteMessages()
        {
            this.requestPickUpDateInformation = await this.websiteService.GetSiteMessage(
                SiteMessageConstants.NameCheckoutRequestedPickUpDateMessage,
                SiteMessageConstants.DefaultValueCheckoutRequestedPickUpDateMessage);

            this.requestDeliveryDateInformation = await this.websiteService.GetSiteMessage(
                SiteMessageConstants.NameCheckoutRequestedDeliveryDateMessage,
                SiteMessageConstants.DefaultValueCheckoutRequestedDeliveryDateMessage);
        }

        /// <summary>
        /// Creates a new date cell on each call, so any earlier date text on the cell is replaced
        /// by the "select date" prompt.
        /// </summary>
        private void SetupRequestPickUpDateItem()
        {
            this.requestPickUpDateItem = new DefaultSubtitleCellViewModel
            {
                Title = LocalizationConstants.Keyword.Date.Localized(),
                Value = LocalizationConstants.Keyword.SelectDate.Localized(),
                HasAction = true,
                ActionLink = new MvxCommand(this.ChangePickUpDate)
            };

            // Only a required pick-up date gets a validator; otherwise the cell has none, and its
            // IsValid is whatever the cell type gives by default.
            if (this.requestDateType == RequestDateType.PickUp && this.appConfigurationService.CustomRequireRequestedPickupDate)
            {
                this.requestPickUpDateItem.OnIsValidChanged = this.UpdateIsRequiredDataEntered;
                this.requestPickUpDateItem.Validator = new RequestedPickupDateValidator();

                // Validates at once so IsValid holds for the first value before the user picks a
                // date; OnIsValidChanged then re-runs the completeness check.
                this.requestPickUpDateItem.ValidateValue();
            }
        }

        /// <summary>
        /// Works on fields, not properties, so choosing the first carrier and service here does not
        /// fire the carrier setter's patch.
        /// </summary>
        private void SetupCarrierAndMethodOptions()
        {
            this.Carriers = this.cart?.Carriers?.ToList();

            this.selectedCarrier = this.cart?.Carrier;
            // A cart carrier with no Id falls back to the first listed carrier; otherwise the
            // entry with the same Id in Carriers is used, and if there is none, the cart's own
            // object is kept.
            if (this.selectedCarrier?.Id == null)
            {
                this.selectedCarrier = this.Carriers?.FirstOrDefault();
            }
            else if (this.Carriers != null)
            {
                foreach (var carrier in this.Carriers)
                {
                    if (carrier?.Id != null && carrier.Id.Value.Equals(this.selectedCarrier?.Id))
                    {
                        this.selectedCarrier = carrier;
                        break;
                    }
                }
            }

            // With no carrier there are no services to choose, so selectedShipVia keeps its last
            // value.
            if (this.selectedCarrier != null)
            {
                this.UpdateCurrentShipVias();
            }
        }

        /// <summary>
        /// Rebuilds every group from scratch and replaces Sections; the address change calls it
        /// again, so cells are recreated, not updated.
        /// </summary>
        private void SetupDataSource()
        {
            var sections = new MvxObservableCollection<CellGroupViewModel>();

            sections.Add(new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.BillingAddress.Localized().ToUpper(),
                Cells = new MvxObservableCollection<object>
                {
                    new OptionalAddressViewModel
                    {
                        Address = this.sessionService.CurrentSession?.BillTo,
                        HasAction = false,
                        IsTitleHighlighted = true
                    }
                }
            });

            // The ship layout is used when the session has no fulfillment method, when it equals
            // the Ship description, or when will call is off; UpdateIsRequiredDataEntered tests
            // the same condition.
            if (this.sessionService.CurrentSession?.FulfillmentMethod == null || this.sessionService.CurrentSession.FulfillmentMethod.Equals(FulfillmentMethodType.Ship.Description()) || !this.hasWillCall)
            {
                // Must run before the cells below are built, because they read selectedCarrier and
                // selectedShipVia for their captions.
                this.SetupCarrierAndMethodOptions();

                this.shippingCarrierItem = new DefaultSubtitleCellViewModel
                {
                    Title = LocalizationConstants.Keyword.Carrier.Localized(),
                    Value = this.selectedCarrier?.Description,
                    HasAction = true,
                    ActionLink = new MvxCommand(this.ChangeCarrier)
                };

                this.shippingMethodItem = new DefaultSubtitleCellViewModel
                {
                    Title = LocalizationConstants.Keyword.Service.Localized(),
                    Value = this.selectedShipVia?.Description,
                    HasAction = true,
                    ActionLink = new MvxCommand(this.ChangeMethod)
                };

                sections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShippingAddress.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new OptionalAddressViewModel
                        {
                            Address = this.shippingAddress,
                            HasAction = true,
                            IsTitleHighlighted = true,
                            ActionLink = new MvxAsyncCommand(this.ChangeShippingAddress)
                        }
                    }
                });

                sections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShippingMethod.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        this.shippingCarrierItem,
                        this.shippingMethodItem,
                    },
                });

                // The delivery date group appears only when the cart settings allow a requested
                // delivery date; otherwise requestDateType stays as it was.
                if (this.cartSettings != null && this.cartSettings.CanRequestDeliveryDate)
                {
                    this.requestDateType = RequestDateType.Delivery;
                    if (this.cartSettings.MaximumDeliveryPeriod > 0)
                    {
                        var date = DateTime.Now.AddDays(this.cartSettings.MaximumDeliveryPeriod);

                        this.MaximumDeliveryDate = date;
                    }

                    this.SetupRequestPickUpDateItem();

                    var informationItem = new SimpleTextCellViewModel
                    {
                        Text = this.requestDeliveryDateInformation,
                    };

                    var informationHeader = LocalizationConstants.Keyword.RequestDeliveryDateOptional.Localized().ToUpper();

                    sections.Add(new CellGroupViewModel
                    {
                        GroupTitle = informationHeader,
                        Cells = new MvxObservableCollection<object>
                        {
                            this.requestPickUpDateItem,
                            informationItem,
                        },
                    });
                }
            }
            else
            {
                sections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.PickUpLocation.Localized(),
                    Cells = new MvxObservableCollection<object>
                    {
                        PickUpLocationAddressHelper.CreatePickUpLocationViewModel(this.platformService, this.mapService, this.sessionService.CurrentSession?.PickUpWarehouse, false, false)
                    },
                });

                // Set before SetupRequestPickUpDateItem, since that method attaches the validator
                // only for PickUp.
                this.requestDateType = RequestDateType.PickUp;
                this.SetupRequestPickUpDateItem();

                var informationItem = new SimpleTextCellViewModel
                {
                    Text = this.requestPickUpDateInformation,
                };

                // The header says required or optional to match the same setting that decides
                // whether the validator is attached.
                var informationHeader = this.appConfigurationService.CustomRequireRequestedPickupDate ?
                    LocalizationConstants.Keyword.RequestPickUpDateRequired.Localized().ToUpper() :
                    LocalizationConstants.Keyword.RequestPickUpDateOptional.Localized().ToUpper();

                sections.Add(new CellGroupViewModel
                {
                    GroupTitle = informationHeader,
                    Cells = new MvxObservableCollection<object>
                    {
                        this.requestPickUpDateItem,
                        informationItem,
                    },
                });
            }

            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = sections,
            };

            // Runs after Sections is replaced, since completeness is worked out from the new cells
            // and the current selections.
            this.UpdateIsRequiredDataEntered();
        }

        /// <summary>
        /// Keeps the current service if the selected carrier offers one with the same Id. Otherwise
        /// it loads that carrier's services and picks the first marked IsDefault, or else the first
        /// one; for example, services A and B(default) give B.
        /// </summary>
        private void UpdateCurrentShipVias()
        {
            if (this.SelectedShipVia == null || !this.selectedCarrier.ShipVias.Any(x => x.Id.Equals(this.SelectedShipVia.Id)))
            {
                this.ShipVias = this.selectedCarrier?.ShipVias?.ToList();
                // Set through the property so the service cell, the cart and the patch all follow
                // the new choice.
                this.SelectedShipVia = this.selectedCarrier?.ShipVias?.Where(
                    item => item?.IsDefault ?? false).ToList().FirstOrDefault() ?? this.ShipVias?.FirstOrDefault();
            }
        }

        private async Task ChangeShippingAddress()
        {
            // Pulsed so the view drops keyboard focus before the address picker opens.
            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            var theParameter = new AddressSelectingParameter
            {
                AllowOneTimeAddress = this.allowOneTimeAddresses,
                OneTimeAddress = this.oneTimeShippingSelected ? this.shippingAddress : null,
                BillTo = this.sessionService.CurrentSession?.BillTo,
                ShipTo = this.shippingAddress,
            };

            AddressSelectingResult theResult;
            // iOS and other platforms open different picker view models with the same parameter
            // and result types.
            if (this.deviceService.IsIOS)
            {
                theResult = await this.navigationService.Navigate<ShipToAddressSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(theParameter);
            }
            else
            {
                theResult = await this.navigationService.Navigate<ShipToAddressExclusiveSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(theParameter);
            }

            // A null result or selection leaves the address unchanged, but the data source is
            // still rebuilt.
            if (theResult?.Selection != null)
            {
                this.shippingAddress = theResult.Selection;
                this.oneTimeShippingSelected = theResult.IsOneTimeAddress;
            }

            this.SetupDataSource();
        }

        /// <summary>
        /// Detaches itself first, so each subscription rebuilds the data source only once.
        /// </summary>
        private void NavigationServiceOnAfterClose(object sender, IMvxNavigateEventArgs navigateEventArgs)
        {
            this.navigationService.AfterClose -= this.NavigationServiceOnAfterClose;
            this.SetupDataSource();
        }

        /// <summary>
        /// Returns before any pulse when there are no carriers, so the view never opens an empty
        /// picker.
        /// </summary>
        private void ChangeCarrier()
        {
            if (this.Carriers == null || this.Carriers.Count == 0)
            {
                return;
            }

            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            this.ShouldPresentCarrierOptions = true;
            this.ShouldPresentCarrierOptions = false;
        }

        /// <summary>
        /// Same guard as ChangeCarrier, applied to the current carrier's services.
        /// </summary>
        private void ChangeMethod()
        {
            if (this.ShipVias == null || this.ShipVias.Count == 0)
            {
                return;
            }

            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            this.ShouldPresentMethodOptions = true;
            this.ShouldPresentMethodOptions = false;
        }

        /// <summary>
        /// Has no guard, so the date picker opens on every tap on either layout.
        /// </summary>
        private void ChangePickUpDate()
        {
            this.ShouldClearFocus = true;
            this.ShouldClearFocus = false;

            this.ShouldPresentPickUpDateOptions = true;
            this.ShouldPresentPickUpDateOptions = false;
        }

        /// <summary>
        /// Any DefaultSubtitleCellViewModel that is not valid makes the step incomplete; other cell
        /// types are skipped. After that, the ship layout needs a carrier, service, ship-to and
        /// bill-to, and the pick-up layout needs a bill-to and a pick-up warehouse.
        /// </summary>
        private void UpdateIsRequiredDataEntered()
        {
            // Called by the date cell's validity callback, which can fire before Sections is first
            // set.
            if (this.Sections == null)
            {
                return;
            }

            foreach (var group in this.Sections?.SectionViewModels)
            {
                foreach (var item in group?.Cells)
                {
                    if (item is DefaultSubtitleCellViewModel cell && !cell.IsValid)
                    {
                        this.IsRequiredDataEntered = false;
                        return;
                    }
                }
            }

            if (this.sessionService.CurrentSession?.FulfillmentMethod == null || this.sessionService.CurrentSession.FulfillmentMethod.Equals(FulfillmentMethodType.Ship.Description()) || !this.hasWillCall)
            {
                this.IsRequiredDataEntered = this.selectedCarrier != null && this.selectedShipVia != null && this.shippingAddress != null && this.sessionService?.CurrentSession?.BillTo != null;
            }
            else
            {
                this.IsRequiredDataEntered = this.sessionService?.CurrentSession?.BillTo != null && this.sessionService?.CurrentSession?.PickUpWarehouse != null;
            }
        }

        /// <summary>
        /// Reloads only the texts; cells that were already built keep the old text until
        /// SetupDataSource runs again.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            await this.LoadSiteMessages();
        }

        public enum CheckoutSectionBillingShippingSectionType
        {
            BillingAddress,
            ShippingAddress,
            ShippingCarrier,
            ShippingMethod,
            OrderNotes,
        }

        /// <summary>
        /// None is the value until SetupDataSource picks Delivery or PickUp; while it is None,
        /// RequestDate writes no date into the cart.
        /// </summary>
        public enum RequestDateType
        {
            None,
            Delivery,
            PickUp,
        }
    }
}
