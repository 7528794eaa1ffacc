/*
 * Shows one saved order and acts on it. Prepare keeps the order passed in. Initialize then builds
 * the footer with its delete and place commands, sets the localized titles and reads the order
 * again by id with its lines. Each line gets its own initialized view model, and the lines are
 * placed between this view model, acting as header, and the footer. The line commands copy one
 * line's product, quantity and unit into the current cart or, for a signed-in user, into a list.
 * Deleting or placing the order sets the saved orders reload flag in the navigation state and
 * closes this screen; placing also switches to the cart tab.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    using Cart = Jalnotec.Commerce.API.Models.Cart;

    /// <summary>
    /// One saved order: its header (this view model), its lines and a footer that deletes it or
    /// places it, which puts its lines back into the current cart. Single lines can also be added
    /// to the cart or to a list.
    /// </summary>
    public class SavedOrdersDetailViewModel : ViewModelBase<Cart>
    {
        private readonly ICartService cartService;
        private readonly IWishListService wishListService;
        private readonly IAuthenticationService authenticationService;
        private readonly ILocatorService locatorService;
        private readonly INavigationState navigationState;

        /// <summary>
        /// The saved order handed in by the list; its lines are read again by id.
        /// </summary>
        private Cart savedOrder;

        /// <summary>
        /// Null until the first successful read; PlaceSavedOrderAsync falls back to savedOrder
        /// while it is.
        /// </summary>
        private Cart cart;
        private ListViewGroupViewModel dataSource;
        /// <summary>
        /// Created in Initialize before the first load, because LoadSavedOrderAsync sets
        /// NoCartFound on it and ReloadLocalization fills in its titles.
        /// </summary>
        private SavedOrdersDetailFooterViewModel footerViewModel;
        private string orderDateTitle;
        private string orderDateDisplay;
        private string subtotalTitle;

        private MvxAsyncCommand<CartLineViewModel> addToCartCommand;
        private MvxAsyncCommand<CartLineViewModel> addToListCommand;

        public SavedOrdersDetailViewModel(
            ICartService cartService,
            IWishListService wishListService,
            IAuthenticationService authenticationService,
            ILocatorService locatorService,
            INavigationState navigationState,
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
            this.cartService = cartService;
            this.wishListService = wishListService;
            this.authenticationService = authenticationService;
            this.locatorService = locatorService;
            this.navigationState = navigationState;
        }

        #region Properties

        /// <summary>
        /// The saved order with its lines, as last read.
        /// </summary>
        public Cart Cart
        {
            get => this.cart;
            set
            {
                this.cart = value;
                this.RaisePropertyChanged(() => this.Cart);
            }
        }

        /// <summary>
        /// Header (this view model), one group of lines, then the footer with the order actions.
        /// </summary>
        public ListViewGroupViewModel DataSource
        {
            get => this.dataSource;
            set
            {
                this.dataSource = value;
                this.RaisePropertyChanged(() => this.DataSource);
            }
        }

        public string OrderDateTitle
        {
            get => this.orderDateTitle;
            set
            {
                this.orderDateTitle = value;
                this.RaisePropertyChanged(() => this.OrderDateTitle);
            }
        }

        public string OrderDateDisplay
        {
            get => this.orderDateDisplay;
            set
            {
                this.orderDateDisplay = value;
                this.RaisePropertyChanged(() => this.OrderDateDisplay);
            }
        }

        public string SubtotalTitle
        {
            get => this.subtotalTitle;
            set
            {
                this.subtotalTitle = value;
                this.RaisePropertyChanged(() => this.SubtotalTitle);
            }
        }

        /// <summary>
        /// Adds the line's product, in the line's quantity and unit, to the current cart.
        /// </summary>
        public MvxAsyncCommand<CartLineViewModel> AddToCartCommand
        {
            get
            {
                // Created on first read and kept, so every later read of the property returns the
                // same command instance.
                this.addToCartCommand = this.addToCartCommand ?? new MvxAsyncCommand<CartLineViewModel>(this.AddToCartAsync);
                return this.addToCartCommand;
            }
        }

        public MvxAsyncCommand<CartLineViewModel> AddToListCommand
        {
            get
            {
                this.addToListCommand = this.addToListCommand ?? new MvxAsyncCommand<CartLineViewModel>(this.AddToListAsync);
                return this.addToListCommand;
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameSavedOrderDetail;

        /// <summary>
        /// Null until an order with an id has been handed in; otherwise the order id is appended as
        /// the cartId query value of the site path.
        /// </summary>
        protected override string WebsitePath => this.savedOrder?.Id == null ? null : "redirectto/SavedOrderDetailPage?cartId=" + this.savedOrder.Id;

        #endregion

        #region Life cycle

        public override void Prepare(Cart parameter)
        {
            base.Prepare(parameter);

            // Only stored here; Initialize, which runs after Prepare, reads its id to load the
            // lines.
            this.savedOrder = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Enables the overflow menu, whose items come from GetOverflowToolMenu below.
            this.HasOverflowMenu = true;

            // Built before ReloadLocalization and the first load, since both write to the footer.
            this.footerViewModel = new SavedOrdersDetailFooterViewModel
            {
                DeleteSavedOrderCommand = new MvxAsyncCommand(this.DeleteSavedOrderAsync),
                PlaceSavedOrderCommand = new MvxAsyncCommand(this.PlaceSavedOrderAsync)
            };

            // Runs once the footer exists, so the footer's delete and place titles are filled in
            // as well.
            this.ReloadLocalization();

            await this.LoadSavedOrderAsync();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // An order without an id is tracked with an empty cart id rather than null.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyCartId, this.savedOrder?.Id ?? string.Empty));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.SavedOrderDetails.Localized();
            this.OrderDateTitle = LocalizationConstants.Keyword.OrderDate.Localized();
            this.SubtotalTitle = LocalizationConstants.Keyword.Subtotal.Localized();

            // The footer is created only in Initialize; until then only this view model's own
            // titles can be set.
            if (this.footerViewModel != null)
            {
                this.footerViewModel.DeleteSavedOrderTitle = LocalizationConstants.Keyword.DeleteSavedOrder.Localized();
                this.footerViewModel.PlaceSavedOrderTitle = LocalizationConstants.Keyword.PlaceSavedOrder.Localized();
            }
        }

        /// <summary>
        /// Called by the view's back button.
        /// </summary>
        public void BackEvent(object sender, EventArgs e)
        {
            this.navigationService.Close(this);
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var menu = base.GetOverflowToolMenu();

            // Replaces any items the base menu had, leaving only the view-on-website entry.
            menu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = this.ViewOnWebsite
                }
            };

            return menu;
        }

        #endregion

        #region Loading

        /// <summary>
        /// A failed read keeps whatever was shown and tells the user; while offline it shows the
        /// offline message instead.
        /// </summary>
        private async Task LoadSavedOrderAsync()
        {
            // With no id there is nothing to read, and Guid.Parse below needs a non-empty id.
            if (string.IsNullOrEmpty(this.savedOrder?.Id))
            {
                return;
            }

            this.IsLoading = true;
            try
            {
                // Updates IsOffline first, so that a null result can be shown as the offline
                // message instead of a data error.
                this.RefreshOnlineStatus();

                // Expanding "cartlines" requests the order together with its lines. An id that is
                // not a GUID makes Guid.Parse throw, which the catch turns into the data error
                // popup.
                var savedOrderDetail = await this.cartService.GetCart(new CartDetailQueryParameters
                {
                    CartId = Guid.Parse(this.savedOrder.Id),
                    Expand = new List<string> { "cartlines" }
                });

                if (savedOrderDetail == null)
                {
                    if (this.IsOffline)
                    {
                        this.ShowOfflineMessage = true;
                    }
                    else
                    {
                        this.DisplayDataErrorPopup();
                    }

                    // Leaves Cart and DataSource as they were; the finally block still clears
                    // IsLoading.
                    return;
                }

                this.Cart = savedOrderDetail;
                // Stays null when the order has no date; otherwise the date is converted to local
                // time before it is formatted.
                this.OrderDateDisplay = savedOrderDetail.OrderDate?.ToLocalTime().ToString(CoreConstants.DateFormatString);

                var cartLineViewModels = new List<object>();
                // A null line list is treated as empty, which gives no cells and marks the footer
                // as having no lines.
                foreach (var cartLine in savedOrderDetail.CartLines ?? new List<CartLine>())
                {
                    var viewModel = this.locatorService.Construct<CartLineViewModel>();
                    viewModel.Prepare(cartLine);
                    // Lines are initialized one at a time, and each is awaited before the next one
                    // starts.
                    await viewModel.Initialize();
                    cartLineViewModels.Add(viewModel);
                }

                // True only when the order has no lines, so the footer can show its empty state.
                this.footerViewModel.NoCartFound = cartLineViewModels.Count == 0;

                // Counts CartLines directly, which matches the number of cells. For example, three
                // lines fill the localized contents text with 3 and put the group title in upper
                // case.
                var lineCount = savedOrderDetail.CartLines?.Count ?? 0;
                // The whole data source is replaced on every load instead of being edited in
                // place, so the bound list rebuilds from this one property change.
                this.DataSource = new ListViewGroupViewModel
                {
                    HeaderViewModel = this,
                    SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                    {
                        new CellGroupViewModel
                        {
                            GroupTitle = string.Format(LocalizationConstants.Keyword.CartContentsItems.Localized(), lineCount).ToUpper(),
                            Cells = new MvxObservableCollection<object>(cartLineViewModels)
                        }
                    },
                    FooterViewModel = this.footerViewModel
                };
            }
            catch (Exception exception)
            {
                // Covers a failed read as well as an invalid id: the exception is tracked and the
                // same data error popup is shown.
                this.trackingService.TrackException(exception);
                this.DisplayDataErrorPopup();
            }
            finally
            {
                // Runs on every path, including the early return for a null result.
                this.IsLoading = false;
            }
        }

        #endregion

        #region Line actions

        private async Task AddToCartAsync(CartLineViewModel cartLineViewModel)
        {
            // A missing view model or line does nothing.
            var cartLine = cartLineViewModel?.CartLine;
            if (cartLine == null)
            {
                return;
            }

            // Refreshes the status so a connection lost since the screen loaded is caught before
            // the request.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Tracked before the request, so a failed add is recorded as well.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventAddToCart, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, cartLine.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber)));

            // Copies the saved line's product, quantity and unit; a null result is treated as a
            // failed add.
            var addedCartLine = await this.cartLineService.AddCartLine(new AddCartLine
            {
                ProductId = cartLine.ProductId,
                QtyOrdered = cartLine.QtyOrdered,
                UnitOfMeasure = cartLine.UnitOfMeasure
            });

            string message;
            if (addedCartLine != null)
            {
                // Set directly so the cart tab badge updates without reloading the cart.
                this.cartService.IsCartEmpty = false;
                message = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartSuccess, SiteMessageConstants.DefaultValueAddToCartSuccess);
            }
            else
            {
                message = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartFail, SiteMessageConstants.DefaultValueAddToCartFail);
            }

            // A toast is shown either way, with the success or the failure message.
            this.platformService.DisplayToast(message);
        }

        /// <summary>
        /// Lists belong to a user, so a guest is asked to sign in first.
        /// </summary>
        private async Task AddToListAsync(CartLineViewModel cartLineViewModel)
        {
            var cartLine = cartLineViewModel?.CartLine;
            if (cartLine == null)
            {
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Checked only once the device is known to be online.
            if (!await this.authenticationService.IsAuthenticatedAsync())
            {
                await this.DisplayNotSignedInAlert(LocalizationConstants.Keyword.PleaseSignInBeforeAddingToList.Localized(), TabIndex.Account, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            // A collection holding just this one line, in the shape the add-to-list helper takes.
            var wishListAddToCartCollection = new WishListAddToCartCollection
            {
                WishListLines = new List<AddCartLine>
                {
                    new AddCartLine
                    {
                        ProductId = cartLine.ProductId,
                        QtyOrdered = cartLine.QtyOrdered,
                        UnitOfMeasure = cartLine.UnitOfMeasure
                    }
                }
            };

            // The helper handles the rest of adding to a list, using the services passed in.
            await WishListAddToHelper.SetupAddToListPresentation(
                wishListAddToCartCollection,
                this.settingsService,
                this.navigationService,
                this.wishListService,
                this.platformService,
                this.websiteService);
        }

        #endregion

        #region Order actions

        private async Task DeleteSavedOrderAsync()
        {
            // The empty title leaves only the confirmation message, with Delete as the confirming
            // button.
            var answer = await this.platformService.DisplayAlertAsync(
                string.Empty,
                LocalizationConstants.Keyword.DeleteSavedOrderConfirmMessage.Localized(),
                LocalizationConstants.Keyword.Delete.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());
            // Any answer other than Ok, the Delete button, leaves the order untouched.
            if (answer != AlertAction.Ok)
            {
                return;
            }

            // The online check comes after the confirmation, so an offline user is only told once
            // they have agreed to delete.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;
            var isDeleted = await this.cartService.DeleteCart(this.savedOrder.Id);
            this.IsLoading = false;

            if (!isDeleted)
            {
                var failMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameDeleteCart, SiteMessageConstants.DefaultValueDeleteCartFail);
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), failMessage, LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            this.platformService.DisplayToast(LocalizationConstants.Keyword.OrderDeleted.Localized());
            // Marks the saved orders list for reload so the deleted order no longer appears there.
            this.navigationState.Set(CoreConstants.SavedOrdersShouldReloadKey, true);
            // Only a successful delete closes the screen; after a failure the user stays here with
            // the alert.
            await this.navigationService.Close(this);
        }

        /// <summary>
        /// Placing a saved order puts its lines into the current cart; the user is then taken to
        /// the cart.
        /// </summary>
        private async Task PlaceSavedOrderAsync()
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Prefers the order as last read, with its lines, over the one handed in. The update
            // is sent from what Clone returns, and a null result there or from the cast ends here
            // without a message.
            var savedOrderToPlace = (this.Cart ?? this.savedOrder)?.Clone() as Cart;
            if (savedOrderToPlace == null)
            {
                return;
            }

            // The update is sent with the status set to the CartStatus.Cart member's name.
            savedOrderToPlace.Status = CartStatus.Cart.ToString();

            this.IsLoading = true;
            var updatedCart = await this.cartService.UpdateCart(savedOrderToPlace);
            this.IsLoading = false;

            // A null result is reported as a server communication error, and the screen stays
            // open.
            if (updatedCart == null)
            {
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // Set directly so the cart badge shows items without reading the cart again.
            this.cartService.IsCartEmpty = false;
            this.platformService.DisplayToast(LocalizationConstants.Keyword.ProductsAddToCartSuccess.Localized());
            // Marks the saved orders list for reload after the update.
            this.navigationState.Set(CoreConstants.SavedOrdersShouldReloadKey, true);

            // This screen is closed before the app switches to the cart tab.
            await this.navigationService.Close(this);
            this.platformService.ShowTab(TabIndex.Cart);
        }

        #endregion
    }
}
