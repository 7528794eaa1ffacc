/*
 * Loads the session's current bill-to, ship-to, fulfillment method and pick-up warehouse in
 * Initialize and keeps them only in private fields while the user edits them. Each selection
 * command opens a picker screen and, when a result comes back, updates those fields and calls
 * SetupSections. SetupSections rebuilds the whole cell list and recomputes whether the confirm
 * button is enabled. ConfirmAsync patches a clone of the session, reloads the cart and hands over
 * to FinishAsync, which either closes this screen and switches tab or opens MainViewModel. Cancel
 * takes one of three routes chosen by the parameter's selection mode, and Prepare must run before
 * any of this so that the parameter is set.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
    using Jalnotec.Commerce.Core.ViewModels.Menu;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Lets the user confirm or change the customer the session buys for: the bill-to, and either
    /// the ship-to or, when the store offers pick-up, the pick-up warehouse. The choice is written
    /// to the session only when the confirm button is pressed; then the main screen is shown on the
    /// tab the parameter names.
    /// </summary>
    public class BillToShipToViewModel : ViewModelBase<BillToShipToViewModelParameter>
    {
        private readonly ISessionService sessionService;
        private readonly ICartService cartService;
        private readonly IAuthenticationService authenticationService;
        private readonly IMapService mapService;

        /// <summary>
        /// After Prepare this is never null: a missing parameter is replaced by a default one with
        /// the Account tab and unrestricted mode.
        /// </summary>
        private BillToShipToViewModelParameter parameter;

        /// <summary>
        /// The choice being made. Nothing is sent to the server until ConfirmAsync.
        /// </summary>
        private BillTo selectedBillTo;
        /// <summary>
        /// Kept across switches between shipping and pick-up, so switching back shows the earlier
        /// choice again.
        /// </summary>
        private ShipTo selectedShipTo;
        private Warehouse selectedWarehouse;
        /// <summary>
        /// Only ever true while hasWillCall is true, because each place that sets it to true is
        /// reached only with pick-up offered.
        /// </summary>
        private bool isPickUpSelected;

        /// <summary>
        /// The store offers warehouse pick-up, so the user chooses between shipping and pick-up.
        /// </summary>
        private bool hasWillCall;

        /// <summary>
        /// Replaced as a whole, never edited in place, each time SetupSections runs.
        /// </summary>
        private ListViewGroupViewModel sections;
        private bool hasBackButton;
        private string actionButtonTitle;
        private bool isActionButtonEnabled;

        /// <summary>
        /// Each command is created on the first read of its property and reused after that, so the
        /// view keeps binding to the same instance.
        /// </summary>
        private MvxAsyncCommand actionButtonCommand;
        private MvxAsyncCommand selectBillToCommand;
        private MvxAsyncCommand selectShipToCommand;
        private MvxAsyncCommand selectPickUpLocationCommand;

        public BillToShipToViewModel(
            ISessionService sessionService,
            ICartService cartService,
            IAuthenticationService authenticationService,
            IMapService mapService,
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
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.sessionService = sessionService;
            this.cartService = cartService;
            this.authenticationService = authenticationService;
            this.mapService = mapService;
        }

        #region Properties

        /// <summary>
        /// Read by the presenter: when true, closing this screen also drops the sign-in screens
        /// under it, so the user is back where they were before signing in.
        /// </summary>
        public bool WillNotReloadMainViewModelAfterSignIn => this.parameter?.WillNotReloadMainViewModelAfterSignIn ?? false;

        /// <summary>
        /// Bound by the view; its setter raises the change that makes the list redraw after
        /// SetupSections.
        /// </summary>
        public ListViewGroupViewModel Sections
        {
            get => this.sections;
            set
            {
                this.sections = value;
                this.RaisePropertyChanged(() => this.Sections);
            }
        }

        /// <summary>
        /// Only a change of the current customer can go back; after sign-in the user confirms or
        /// cancels.
        /// </summary>
        public bool HasBackButton
        {
            get => this.hasBackButton;
            set
            {
                this.hasBackButton = value;
                this.RaisePropertyChanged(() => this.HasBackButton);
            }
        }

        public string ActionButtonTitle
        {
            get => this.actionButtonTitle;
            set
            {
                this.actionButtonTitle = value;
                this.RaisePropertyChanged(() => this.ActionButtonTitle);
            }
        }

        /// <summary>
        /// True once a bill-to and, depending on the fulfillment method, a ship-to or a pick-up
        /// warehouse are chosen.
        /// </summary>
        public bool IsActionButtonEnabled
        {
            get => this.isActionButtonEnabled;
            set
            {
                this.isActionButtonEnabled = value;
                this.RaisePropertyChanged(() => this.IsActionButtonEnabled);
            }
        }

        /// <summary>
        /// Runs ConfirmAsync, which checks IsActionButtonEnabled itself rather than relying on the
        /// button being disabled.
        /// </summary>
        public MvxAsyncCommand ActionButtonCommand
        {
            get
            {
                this.actionButtonCommand = this.actionButtonCommand ?? new MvxAsyncCommand(this.ConfirmAsync);
                return this.actionButtonCommand;
            }
        }

        public MvxAsyncCommand SelectBillToCommand
        {
            get
            {
                this.selectBillToCommand = this.selectBillToCommand ?? new MvxAsyncCommand(this.SelectBillToAsync);
                return this.selectBillToCommand;
            }
        }

        public MvxAsyncCommand SelectShipToCommand
        {
            get
            {
                this.selectShipToCommand = this.selectShipToCommand ?? new MvxAsyncCommand(this.SelectShipToAsync);
                return this.selectShipToCommand;
            }
        }

        public MvxAsyncCommand SelectPickUpLocationCommand
        {
            get
            {
                this.selectPickUpLocationCommand = this.selectPickUpLocationCommand ?? new MvxAsyncCommand(this.SelectPickUpLocationAsync);
                return this.selectPickUpLocationCommand;
            }
        }

        /// <summary>
        /// Sent with the view-screen event in ViewAppeared.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameChangeCustomer;

        /// <summary>
        /// A bill-to whose terms forbid shipping (cash on delivery) can only pick up.
        /// </summary>
        private bool IsShippingHidden => this.hasWillCall && this.appConfigurationService.CustomHideShippingFulfillmentMethodByModel(this.selectedBillTo);

        #endregion

        #region Life cycle

        public override void Prepare(BillToShipToViewModelParameter parameter)
        {
            base.Prepare(parameter);

            // The default leaves ActionButtonTitle empty, so ReloadLocalization falls back to the
            // localized Continue text.
            this.parameter = parameter ?? new BillToShipToViewModelParameter
            {
                SelectedTabAfterBillToShipToConfirmation = TabIndex.Account,
                SelectionMode = BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection
            };
            // Both restricted and unrestricted sign-in modes hide the back button; only
            // ChangeOfCurrentBillToShipToSelection shows it.
            this.HasBackButton = this.parameter.SelectionMode == BillToShipToSelectionMode.ChangeOfCurrentBillToShipToSelection;
        }

        /// <summary>
        /// The choice starts from the session: its bill-to, ship-to, fulfillment method and pick-up
        /// warehouse.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            this.IsLoading = true;

            var session = await this.sessionService.GetCurrentSession();
            var accountSettings = await this.settingsService.GetAccountSettingsAsync();
            // Missing account settings count as no pick-up, which keeps the screen in plain
            // shipping mode.
            this.hasWillCall = accountSettings != null && accountSettings.EnableWarehousePickup;

            this.selectedBillTo = session?.BillTo;
            this.selectedShipTo = session?.ShipTo;
            this.selectedWarehouse = session?.PickUpWarehouse;
            // The session stores the method as text, so it is compared with the enum's
            // description. A null session or a null method gives false, and so does any method
            // while pick-up is not offered.
            this.isPickUpSelected = this.hasWillCall && session?.FulfillmentMethod != null && session.FulfillmentMethod.Equals(FulfillmentMethodType.Pickup.Description());
            // Runs after the session's values are read, so a cash-on-delivery bill-to opens in
            // pick-up mode even when the session said ship.
            if (this.IsShippingHidden)
            {
                this.isPickUpSelected = true;
            }

            // Must come after the fields above are set, because it builds the sections and the
            // button state from them.
            this.ReloadLocalization();

            this.IsLoading = false;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Fires on every appearance, including a return from one of the picker screens.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Uses a different title when the store offers pick-up, because the screen then also
            // covers the fulfillment choice.
            this.Title = this.hasWillCall ? LocalizationConstants.Keyword.ChangeCustomerWillCall.Localized() : LocalizationConstants.Keyword.ChangeCustomer.Localized();
            // An empty or missing title from the caller falls back to the localized Continue.
            this.ActionButtonTitle = string.IsNullOrEmpty(this.parameter?.ActionButtonTitle) ? LocalizationConstants.Keyword.Continue.Localized() : this.parameter.ActionButtonTitle;
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();

            // The cells hold their texts, so they are built again in the new language.
            this.SetupSections();
        }

        /// <summary>
        /// A change of the current customer is simply dropped. After sign-in an unrestricted store
        /// keeps the session's customer, while a restricted one signs the user out again, because
        /// nothing may be bought without a chosen customer.
        /// </summary>
        protected override async void Cancel()
        {
            // After Prepare the parameter always exists, so only the mode decides the branch.
            switch (this.parameter?.SelectionMode)
            {
                case BillToShipToSelectionMode.RestrictedLoginBillToShipToSelection:
                    var answer = await this.platformService.DisplayAlertAsync(
                        LocalizationConstants.Keyword.CancelSignIn.Localized(),
                        LocalizationConstants.Keyword.YourChangesWillBeLost.Localized(),
                        LocalizationConstants.Keyword.OK.Localized(),
                        LocalizationConstants.Keyword.Cancel.Localized());
                    // Any answer other than OK leaves the user on this screen with the current
                    // choices.
                    if (answer != AlertAction.Ok)
                    {
                        return;
                    }

                    // The sign-out happens before the cached session is cleared and the screen is
                    // closed, so nothing later reads the signed-out session from the cache.
                    await this.authenticationService.LogoutAsync(false);
                    this.sessionService.ClearCache();
                    await this.navigationService.Close(this);
                    break;
                case BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection:
                    // The session is not patched here, so the customer it had before this screen
                    // stays in force.
                    await this.FinishAsync();
                    break;
                default:
                    // A change of the current customer closes the screen without touching the
                    // session.
                    await this.navigationService.Close(this);
                    break;
            }
        }

        #endregion

        #region Sections

        /// <summary>
        /// Builds two or three groups. The billing address always comes first, then the
        /// ship-or-pick-up choice only when both are possible, then either the pick-up location or
        /// the shipping address.
        /// </summary>
        private void SetupSections()
        {
            var sectionViewModels = new MvxObservableCollection<CellGroupViewModel>
            {
                new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.BillingAddress.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new OptionalAddressViewModel
                        {
                            Address = this.selectedBillTo,
                            Hint = LocalizationConstants.Keyword.SelectBillingAddress.Localized(),
                            HasAction = true,
                            IsTitleHighlighted = true,
                            ActionLink = this.SelectBillToCommand
                        }
                    }
                }
            };

            // The choice between shipping and pick-up is offered only when both are possible.
            if (this.hasWillCall && !this.IsShippingHidden)
            {
                // Option 0 is shipping and option 1 is pick-up; SwitchFulfillmentMethod reads only
                // the second option to decide the mode.
                var fulfillmentMethodCell = new RadioOptionsCellViewModel
                {
                    FirstOption = new OptionViewModel
                    {
                        OptionId = 0,
                        OptionName = LocalizationConstants.Keyword.Ship.Localized(),
                        IsOn = !this.isPickUpSelected
                    },
                    SecondOption = new OptionViewModel
                    {
                        OptionId = 1,
                        OptionName = LocalizationConstants.Keyword.PickUp.Localized(),
                        IsOn = this.isPickUpSelected
                    },
                    HasAction = true
                };
                // The lambda captures this very cell instance so that the switch flips its own
                // options before the sections are rebuilt.
                fulfillmentMethodCell.ActionLink = new MvxCommand(() => this.SwitchFulfillmentMethod(fulfillmentMethodCell));

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShipToPickUp.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object> { fulfillmentMethodCell }
                });
            }

            // The pick-up location cell is built through the shared helper and is given the map
            // service together with the chosen warehouse, which may be null.
            if (this.isPickUpSelected)
            {
                var pickUpLocationCell = PickUpLocationAddressHelper.CreatePickUpLocationViewModel(this.platformService, this.mapService, this.selectedWarehouse, true, false);
                pickUpLocationCell.ActionLink = this.SelectPickUpLocationCommand;
                if (this.selectedWarehouse == null)
                {
                    // With no warehouse chosen, the name line shows the prompt instead, so the
                    // cell is still usable as a link to the finder.
                    pickUpLocationCell.WarehouseName = LocalizationConstants.Keyword.SelectPickUpLocation.Localized();
                }

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.PickUpLocation.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object> { pickUpLocationCell }
                });
            }
            else
            {
                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShippingAddress.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new OptionalAddressViewModel
                        {
                            Address = this.selectedShipTo,
                            Hint = LocalizationConstants.Keyword.SelectShippingAddress.Localized(),
                            // Ship-tos belong to a bill-to, so one can be picked only after the
                            // bill-to.
                            HasAction = this.selectedBillTo != null,
                            IsTitleHighlighted = true,
                            ActionLink = this.SelectShipToCommand
                        }
                    }
                });
            }

            // Assigning a new instance raises the Sections change, so the view rebinds the whole
            // list.
            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = sectionViewModels
            };

            // For example, with a bill-to chosen and pick-up selected but no warehouse yet, the
            // result is false; it becomes true once the finder returns a warehouse.
            this.IsActionButtonEnabled = this.selectedBillTo != null
                && (this.isPickUpSelected ? this.selectedWarehouse != null : this.selectedShipTo != null);
        }

        private void SwitchFulfillmentMethod(RadioOptionsCellViewModel fulfillmentMethodCell)
        {
            // The cell flips its own option first, and the mode is then read back from it, so the
            // field and the cell cannot disagree.
            fulfillmentMethodCell.SwitchOption();
            this.isPickUpSelected = fulfillmentMethodCell.SecondOption.IsOn;
            // Rebuilding swaps the ship-to group for the pick-up group or back, and it
            // re-evaluates the button.
            this.SetupSections();
        }

        #endregion

        #region Selection

        /// <summary>
        /// Choosing another bill-to drops the ship-to, which belonged to the previous one.
        /// </summary>
        private async Task SelectBillToAsync()
        {
            // The picker gets the current bill-to and ship-to. A null result, for example when the
            // user backs out, changes nothing.
            var result = await this.navigationService.Navigate<BillToAddressSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(
                new AddressSelectingParameter
                {
                    BillTo = this.selectedBillTo,
                    ShipTo = this.selectedShipTo
                });

            if (result?.Selection is BillTo billTo)
            {
                // Compares by Id, so picking the same bill-to again keeps its ship-to.
                if (this.selectedBillTo == null || this.selectedBillTo.Id != billTo.Id)
                {
                    this.selectedShipTo = null;
                }

                this.selectedBillTo = billTo;
                // A bill-to that hides shipping forces pick-up. A bill-to that allows shipping
                // does not switch back, so the mode stays pick-up until the user changes it.
                if (this.IsShippingHidden)
                {
                    this.isPickUpSelected = true;
                }

                this.SetupSections();
            }
        }

        private async Task SelectShipToAsync()
        {
            // The cell's action is disabled without a bill-to, but the command can still be
            // executed, so the guard is repeated here.
            if (this.selectedBillTo == null)
            {
                return;
            }

            // One-time addresses are refused, so only saved ship-tos of the chosen bill-to can be
            // picked.
            var result = await this.navigationService.Navigate<ShipToAddressSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(
                new AddressSelectingParameter
                {
                    BillTo = this.selectedBillTo,
                    ShipTo = this.selectedShipTo,
                    AllowOneTimeAddress = false
                });

            if (result?.Selection is ShipTo shipTo)
            {
                this.selectedShipTo = shipTo;
                this.SetupSections();
            }
        }

        /// <summary>
        /// The finder starts around the warehouse chosen so far and closes with the new one.
        /// </summary>
        private async Task SelectPickUpLocationAsync()
        {
            // The finder receives the current warehouse, which is null when none has been picked
            // yet.
            var result = await this.navigationService.Navigate<PickUpLocationFinderViewModel, Warehouse, PickUpLocationFinderResult>(this.selectedWarehouse);

            // A result without a warehouse leaves the previous choice as it was.
            if (result?.Warehouse != null)
            {
                this.selectedWarehouse = result.Warehouse;
                this.SetupSections();
            }
        }

        #endregion

        #region Confirmation

        /// <summary>
        /// Writes the choice to a copy of the session, so the cached session stays as it was if the
        /// server refuses it. The cart is read again afterwards, because its prices and lines
        /// follow the customer.
        /// </summary>
        private async Task ConfirmAsync()
        {
            // The same rule that SetupSections computed guards the server call, so an incomplete
            // choice is never sent.
            if (!this.IsActionButtonEnabled)
            {
                return;
            }

            // The online state is refreshed first so that the offline check sees the current
            // network status rather than an old value.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;

            // Prefers the cached session and fetches it only when there is none in the cache.
            var session = this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession();
            // With no session at all, an empty Session is patched with just the chosen values.
            var sessionClone = (session?.Clone() as Session) ?? new Session();
            sessionClone.BillTo = this.selectedBillTo;
            sessionClone.ShipTo = this.selectedShipTo;
            // Without pick-up offered, the cloned fulfillment method and warehouse pass through
            // untouched.
            if (this.hasWillCall)
            {
                sessionClone.FulfillmentMethod = this.isPickUpSelected ? FulfillmentMethodType.Pickup.Description() : FulfillmentMethodType.Ship.Description();
                // When shipping is chosen, the cloned pick-up warehouse is sent unchanged rather
                // than cleared.
                if (this.isPickUpSelected)
                {
                    sessionClone.PickUpWarehouse = this.selectedWarehouse;
                }
            }

            // A null result means the patch failed. The screen stays open with the user's choices
            // intact so that they can try again.
            var updatedSession = await this.sessionService.PatchSession(sessionClone);
            if (updatedSession == null)
            {
                this.IsLoading = false;
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // The returned cart is not kept here; the call is awaited before the screen hands
            // over.
            await this.cartService.GetCurrentCart();

            this.IsLoading = false;

            // Reached only after a successful patch, so the main screen never opens on a session
            // the server refused.
            await this.FinishAsync();
        }

        /// <summary>
        /// Either goes back to where the user was, on the requested tab, or opens the main screen
        /// again on that tab.
        /// </summary>
        private async Task FinishAsync()
        {
            // The parameter's tab is used when present, and Account otherwise.
            var selectedTab = this.parameter?.SelectedTabAfterBillToShipToConfirmation ?? TabIndex.Account;

            if (this.WillNotReloadMainViewModelAfterSignIn)
            {
                // Closing comes first so that the tab switch happens on the screen underneath,
                // which is left as it was.
                await this.navigationService.Close(this);
                this.platformService.ShowTab(selectedTab);
            }
            else
            {
                // Opens the main screen again with the requested tab selected.
                await this.navigationService.Navigate<MainViewModel, MainViewModelParameter>(new MainViewModelParameter
                {
                    SelectedTab = selectedTab
                });
            }
        }

        #endregion
    }
}
