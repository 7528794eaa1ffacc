/*
 * Runs the Cart tab. LoadCartAsync reads the cart, its promotions, the session and store settings,
 * builds one CartLineViewModel per line and collects the problems that block checkout. Its finally
 * block then rebuilds the header, footer, buttons and sections from that state. Line edits arrive
 * through each line's CartLineUpdateHandler event. Updating or deleting a line, a successful
 * fulfillment switch, clearing and saving all end with LoadCartAsync, so the screen matches the
 * server again. A completed native checkout ends with RefreshAfterOrder or GotoShopAfterOrder. A
 * cart set before Initialize, such as an accepted quote's, is kept and not reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Cart
{
    using Cart = Jalnotec.Commerce.API.Models.Cart;

    /// <summary>
    /// The Cart tab: the current cart's totals (header), its lines, the choice between shipping and
    /// pick-up, and the cart actions (footer). From here the user checks out, submits a
    /// requisition, requests a quote or saves the cart as an order. Checkout and the requisition
    /// confirmation get this view model as their parameter and call back into it when they finish.
    /// </summary>
    public class CartViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Reads the current cart and its promotions, writes status changes for requisitions and
        /// saved orders, and deletes the cart.
        /// </summary>
        private readonly ICartService cartService;
        private readonly ISessionService sessionService;
        private readonly IAuthenticationService authenticationService;
        private readonly IWishListService wishListService;
        /// <summary>
        /// Builds the CartLineViewModel and ProductWarehouseInventoryViewModel instances.
        /// </summary>
        private readonly ILocatorService locatorService;
        private readonly IMapService mapService;
        /// <summary>
        /// Used only to set the saved-orders reload flag after SaveOrderAsync succeeds.
        /// </summary>
        private readonly INavigationState navigationState;

        private Cart cart;
        /// <summary>
        /// Null when the cart has no lines, in which case UpdateHeader shows no promotion rows.
        /// </summary>
        private PromotionCollectionModel promotions;
        /// <summary>
        /// Fetched on the first load and reused on every later one. It decides whether lines may
        /// show the per-warehouse inventory button.
        /// </summary>
        private ProductSettings productSettings;
        /// <summary>
        /// Starts as an empty list rather than null, so SetCartLineViewModels can always walk the
        /// old list to detach handlers.
        /// </summary>
        private List<CartLineViewModel> cartLineViewModels = new List<CartLineViewModel>();
        /// <summary>
        /// Created once and reused across loads. Every Sections object built by UpdateSections
        /// points at this same instance.
        /// </summary>
        private readonly CartViewHeaderViewModel headerViewModel = new CartViewHeaderViewModel();
        /// <summary>
        /// Its four commands are wired once in the constructor; later loads change only its texts
        /// and flags.
        /// </summary>
        private readonly CartViewFooterViewModel footerViewModel = new CartViewFooterViewModel();
        private ListViewGroupViewModel sections;

        /// <summary>
        /// Refreshed at the start of each LoadCartAsync. It gates the tax and shipping rows, saved
        /// orders, the quote button, the fulfillment choice and the overflow menu item.
        /// </summary>
        private bool isAuthenticated;
        /// <summary>
        /// Taken from the session. It switches the quote button's title between Create a Quote and
        /// Request Quote.
        /// </summary>
        private bool isSalesPerson;

        /// <summary>
        /// The store offers pick-up and the user may switch between shipping and pick-up.
        /// </summary>
        private bool canChooseFulfillmentMethod;
        /// <summary>
        /// True when the session's fulfillment method equals the pick-up description. It sets which
        /// radio option is on, whether the pick-up address cell shows and which insufficient-stock
        /// message is used.
        /// </summary>
        private bool isPickUpSelected;

        /// <summary>
        /// Set by the first ViewAppearing; every later appearance reads the cart again, because it
        /// may have changed on another tab.
        /// </summary>
        private bool hasAppeared;

        /// <summary>
        /// Texts of the problems that stop the cart from being checked out, one per line.
        /// </summary>
        private string cartProblemsMessage;

        private bool isAcceptQuote;
        private string checkoutButtonTitle;
        private bool isCheckoutEnabled;
        private string requestQuoteButtonTitle;
        private bool isRequestQuoteVisible;
        private ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel;

        /// <summary>
        /// These commands are created on first read of their properties and then cached.
        /// </summary>
        private MvxAsyncCommand<CartLineViewModel> deleteCartLineCommand;
        private MvxCommand<CartLineViewModel> selectCartLineCommand;
        private MvxAsyncCommand checkoutCommand;
        private MvxAsyncCommand requestQuoteCommand;
        private MvxAsyncCommand<WarehouseInventoryViewParameters> presentWarehouseInventoryCommand;

        #endregion

        /// <summary>
        /// Keeps the cart-specific services and wires the footer commands once, since
        /// footerViewModel lives as long as this view model.
        /// </summary>
        public CartViewModel(
            ICartService cartService,
            ISessionService sessionService,
            IAuthenticationService authenticationService,
            IWishListService wishListService,
            ILocatorService locatorService,
            IMapService mapService,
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
            this.sessionService = sessionService;
            this.authenticationService = authenticationService;
            this.wishListService = wishListService;
            this.locatorService = locatorService;
            this.mapService = mapService;
            this.navigationState = navigationState;

            // ContinueShopping is synchronous; the other three footer actions are async and call
            // the server.
            this.footerViewModel.ContinueShoppingCommand = new MvxCommand(this.ContinueShopping);
            this.footerViewModel.AddCartToListCommand = new MvxAsyncCommand(this.AddCartToListAsync);
            this.footerViewModel.ClearCartCommand = new MvxAsyncCommand(this.ClearCartAsync);
            this.footerViewModel.SaveOrderCommand = new MvxAsyncCommand(this.SaveOrderAsync);
        }

        #region Properties

        /// <summary>
        /// The cart shown and checked out. The tab reads the current cart; accepting a job quote
        /// sets the quote's cart here before Initialize, and Initialize then leaves it as it is.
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
        /// True while Cart is an accepted quote's cart rather than the current cart; checkout then
        /// reads that cart by id and applies no promotions.
        /// </summary>
        public bool IsAcceptQuote
        {
            get => this.isAcceptQuote;
            set
            {
                this.isAcceptQuote = value;
                this.RaisePropertyChanged(() => this.IsAcceptQuote);
            }
        }

        /// <summary>
        /// Lines that require a quote cannot be ordered; when true, checkout leaves them out of the
        /// order.
        /// </summary>
        public bool ShouldRemoveCartLinesQuoteRequired { get; set; }

        /// <summary>
        /// Set by checkout when the user leaves the order confirmation to go on shopping.
        /// </summary>
        public bool ShouldGoToShop { get; set; }

        /// <summary>
        /// Header (totals), the pick-up/shipping choice, the lines, then the footer (actions).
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

        public string CheckoutButtonTitle
        {
            get => this.checkoutButtonTitle;
            set
            {
                this.checkoutButtonTitle = value;
                this.RaisePropertyChanged(() => this.CheckoutButtonTitle);
            }
        }

        /// <summary>
        /// CheckoutAsync tests this flag again, so an enabled button left over from an earlier
        /// state still cannot start checkout for a cart with problems.
        /// </summary>
        public bool IsCheckoutEnabled
        {
            get => this.isCheckoutEnabled;
            set
            {
                this.isCheckoutEnabled = value;
                this.RaisePropertyChanged(() => this.IsCheckoutEnabled);
            }
        }

        public string RequestQuoteButtonTitle
        {
            get => this.requestQuoteButtonTitle;
            set
            {
                this.requestQuoteButtonTitle = value;
                this.RaisePropertyChanged(() => this.RequestQuoteButtonTitle);
            }
        }

        public bool IsRequestQuoteVisible
        {
            get => this.isRequestQuoteVisible;
            set
            {
                this.isRequestQuoteVisible = value;
                this.RaisePropertyChanged(() => this.IsRequestQuoteVisible);
            }
        }

        public ProductWarehouseInventoryViewModel ProductWarehouseInventoryViewModel
        {
            get => this.productWarehouseInventoryViewModel;
            set
            {
                this.productWarehouseInventoryViewModel = value;
                this.RaisePropertyChanged(() => this.ProductWarehouseInventoryViewModel);
            }
        }

        public MvxAsyncCommand<CartLineViewModel> DeleteCartLineCommand
        {
            get
            {
                // Created on first read and cached, so every binding and every line gets the same
                // command instance.
                this.deleteCartLineCommand = this.deleteCartLineCommand ?? new MvxAsyncCommand<CartLineViewModel>(this.DeleteCartLineAsync);
                return this.deleteCartLineCommand;
            }
        }

        public MvxCommand<CartLineViewModel> SelectCartLineCommand
        {
            get
            {
                this.selectCartLineCommand = this.selectCartLineCommand ?? new MvxCommand<CartLineViewModel>(this.SelectCartLine);
                return this.selectCartLineCommand;
            }
        }

        /// <summary>
        /// Checks out, or submits the cart as a requisition when the user buys through
        /// requisitions.
        /// </summary>
        public MvxAsyncCommand CheckoutCommand
        {
            get
            {
                this.checkoutCommand = this.checkoutCommand ?? new MvxAsyncCommand(this.CheckoutAsync);
                return this.checkoutCommand;
            }
        }

        public MvxAsyncCommand RequestQuoteCommand
        {
            get
            {
                this.requestQuoteCommand = this.requestQuoteCommand ?? new MvxAsyncCommand(this.RequestQuoteAsync);
                return this.requestQuoteCommand;
            }
        }

        /// <summary>
        /// Shared by every line; ProductWarehouseInventoryViewModel is set in Initialize first.
        /// </summary>
        public MvxAsyncCommand<WarehouseInventoryViewParameters> PresentWarehouseInventoryCommand
        {
            get
            {
                this.presentWarehouseInventoryCommand = this.presentWarehouseInventoryCommand ?? new MvxAsyncCommand<WarehouseInventoryViewParameters>(this.PresentWarehouseInventoryAsync);
                return this.presentWarehouseInventoryCommand;
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameCart;

        protected override string WebsitePath => "redirectto/CartPage";

        /// <summary>
        /// False for a null cart, a null line list or an empty one. Most footer and quote actions
        /// return early when it is false.
        /// </summary>
        private bool HasCartLines => this.Cart?.CartLines != null && this.Cart.CartLines.Count > 0;

        #endregion

        #region Life cycle

        /// <summary>
        /// The current cart is read unless a cart was handed in, as accepting a job quote does.
        /// </summary>
        public override async Task Initialize()
        {
            // The base class initializes first. The inventory view model is built next, because
            // PresentWarehouseInventoryCommand, handed to every line, calls it.
            await base.Initialize();

            this.ProductWarehouseInventoryViewModel = this.locatorService.Construct<ProductWarehouseInventoryViewModel>();
            // Tells the inventory view which screen it was opened from.
            this.ProductWarehouseInventoryViewModel.ParentScreenName = this.ScreenName;

            this.HasOverflowMenu = true;
            // Called here so that titles, buttons and an empty section layout exist even before
            // any cart has loaded.
            this.ReloadLocalization();

            if (this.Cart == null)
            {
                await this.LoadCartAsync();
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Skipped on the first appearance, since Initialize has just loaded. It is also
            // skipped for an accepted quote's cart, which the current cart must not replace, and
            // while a load is already running.
            if (this.hasAppeared && !this.IsAcceptQuote && !this.IsLoading)
            {
                // Not awaited, so the tab shows at once; LoadCartAsync tracks its own errors.
                this.LoadCartAsync();
            }

            this.hasAppeared = true;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // Logged on every appearance, not only the first.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.Cart.Localized();

            this.footerViewModel.ClearCartTitle = LocalizationConstants.Keyword.ClearCart.Localized();
            this.footerViewModel.AddCartToListTitle = LocalizationConstants.Keyword.AddAllToList.Localized();
            this.footerViewModel.ContinueShoppingTitle = LocalizationConstants.Keyword.ContinueShopping.Localized();
            this.footerViewModel.SaveOrderTitle = LocalizationConstants.Keyword.SaveOrder.Localized();

            // Rebuilt so the language-dependent texts refresh. These builders read the current
            // fields and also work before any cart exists.
            this.UpdateButtons();
            this.UpdateHeader();
            this.UpdateSections();
        }

        /// <summary>
        /// View on Website, and Saved Orders for a signed-in user.
        /// </summary>
        protected override IToolMenu GetOverflowToolMenu()
        {
            var menu = base.GetOverflowToolMenu();

            // Uses the flag from the last LoadCartAsync, so the menu reflects the sign-in state as
            // of that load.
            if (this.isAuthenticated)
            {
                menu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.SavedOrders.Localized(),
                    IsSelected = false,
                    Action = this.ShowSavedOrders
                });
            }

            return menu;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Reads the current cart with its lines, shipping and tax, and its promotions, then
        /// rebuilds every part of the screen. A cart that cannot be read shows the loading error in
        /// the header and keeps no lines.
        /// </summary>
        public async Task LoadCartAsync()
        {
            // Both loading flags go up first. The finally block lowers them whatever happens,
            // including the early return for a missing cart.
            this.IsLoading = true;
            this.headerViewModel.IsLoading = true;
            this.DoesDataLoadingFailed = false;

            // Paired with Profiler.Stop in the finally block, so each start has a stop even on
            // failure.
            Profiler.Start("CartViewModel -> LoadCartAsync");
            try
            {
                this.RefreshOnlineStatus();

                this.isAuthenticated = await this.authenticationService.IsAuthenticatedAsync();
                // Read from the server only while still null, and cached for later loads.
                this.productSettings = this.productSettings ?? await this.settingsService.GetProductSettingsAsync();

                var currentCart = await this.cartService.GetCurrentCart(true, false, true, true, false, false);
                // Null means the cart could not be read. The cart and lines are cleared, and the
                // offline message follows the current connection state.
                if (currentCart == null)
                {
                    this.DoesDataLoadingFailed = true;
                    this.ShowOfflineMessage = this.IsOffline;
                    this.Cart = null;
                    this.SetCartLineViewModels(new List<CartLineViewModel>());
                    this.headerViewModel.ErrorCartView = this.CreateErrorMessageCell(LocalizationConstants.Keyword.ErrorLoadingCart.Localized());
                    return;
                }

                this.Cart = currentCart;
                // Promotions are requested only for a cart with lines.
                this.promotions = this.HasCartLines ? await this.cartService.GetCurrentCartPromotions() : null;

                // Guests get no session. For a signed-in user the cached session is used before
                // the server is asked.
                var session = this.isAuthenticated ? (this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession()) : null;
                this.isSalesPerson = session?.IsSalesPerson ?? false;
                // An exact, case-sensitive comparison with the pick-up description. A null method
                // counts as shipping.
                this.isPickUpSelected = session?.FulfillmentMethod != null && session.FulfillmentMethod.Equals(FulfillmentMethodType.Pickup.Description());
                // All three conditions must hold, and the configuration calls run only for a
                // signed-in user. Since the test is != true, a null from
                // CustomHideShippingFulfillmentMethod counts as not hiding shipping.
                this.canChooseFulfillmentMethod = this.isAuthenticated
                    && await this.appConfigurationService.HasWillCall()
                    && await this.appConfigurationService.CustomHideShippingFulfillmentMethod() != true;

                // These two calls set cartLineViewModels and cartProblemsMessage, which the
                // builders in the finally block read.
                await this.CreateCartLineViewModelsAsync();
                await this.UpdateCartProblemsAsync();

                // A cart without lines shows the store's no-lines message in the header instead of
                // the line section.
                this.headerViewModel.ErrorCartView = this.HasCartLines
                    ? null
                    : this.CreateErrorMessageCell(await this.websiteService.GetSiteMessage(SiteMessageConstants.NameNoOrderLines, SiteMessageConstants.DefaultValueNoOrderLines));
            }
            catch (Exception exception)
            {
                // After an exception the fields keep whatever was set before the failure, and the
                // finally block still rebuilds the screen from them.
                this.trackingService.TrackException(exception);
                this.DoesDataLoadingFailed = true;
            }
            finally
            {
                // UpdateButtons reads cartProblemsMessage from this load. UpdateSections wraps the
                // same header and footer objects updated just above.
                this.UpdateHeader();
                this.UpdateFooter();
                this.UpdateButtons();
                this.UpdateSections();

                this.headerViewModel.IsLoading = false;
                this.IsLoading = false;
                Profiler.Stop("CartViewModel -> LoadCartAsync");
            }
        }

        /// <summary>
        /// Reloads the cart once an order or a requisition has been placed from it.
        /// </summary>
        public async Task RefreshAfterOrder()
        {
            // Cleared so the flag from this order does not carry over to the next checkout.
            this.ShouldGoToShop = false;
            await this.LoadCartAsync();
        }

        /// <summary>
        /// Shows the Shop tab once an order or a requisition has been placed, and reloads the cart,
        /// which is empty again.
        /// </summary>
        public async Task GotoShopAfterOrder()
        {
            // Cleared for the same reason as in RefreshAfterOrder, before the tab switch and the
            // reload.
            this.ShouldGoToShop = false;
            this.platformService.ShowTab(TabIndex.Shop);
            await this.LoadCartAsync();
        }

        /// <summary>
        /// Handlers are detached from the previous line view models before they are replaced, so a
        /// discarded line can no longer start an update.
        /// </summary>
        private async Task CreateCartLineViewModelsAsync()
        {
            // One message is fetched per load and shared by every line. Stores that show backfill
            // use the backfill text, and all others use the too-many-requested text.
            var insufficientInventoryMessageFormat = this.appConfigurationService.CustomDisplayBackfillMessage
                ? await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCartLineBackfillMessage, SiteMessageConstants.DefaultCartLineBackfillMessage)
                : await this.websiteService.GetSiteMessage(SiteMessageConstants.NameTooManyQtyRequested, SiteMessageConstants.DefaultValueTooManyQtyRequested);
            // Worked out once from the product settings, then narrowed for each line below.
            var shouldShowWarehouseInventoryButton = Helpers.Utils.IsInventoryPerWarehouseButtonShownAsync(this.productSettings);

            var viewModels = new List<CartLineViewModel>();
            // A null cart or a null line list builds no line view models.
            foreach (var cartLine in this.Cart?.CartLines ?? new List<CartLine>())
            {
                var viewModel = this.locatorService.Construct<CartLineViewModel>();
                // Each line gets its CartLine through Prepare before Initialize runs.
                viewModel.Prepare(cartLine);
                viewModel.QuoteId = this.Cart.Id;
                viewModel.InsufficientInventoryMessageFormat = insufficientInventoryMessageFormat;
                viewModel.PresentWarehouseInventoryCommand = this.PresentWarehouseInventoryCommand;
                // The button shows only when the store allows it and the line has availability
                // data whose message type is not None.
                viewModel.ShouldShowWarehouseInventoryButton = shouldShowWarehouseInventoryButton
                    && cartLine.Availability != null
                    && cartLine.Availability.MessageType != AvailabilityMessageType.None;
                // Lines are initialized one after another, so this takes longer as the number of
                // lines grows.
                await viewModel.Initialize();
                viewModels.Add(viewModel);
            }

            // Swapped in only after every line is ready, so handlers are never attached to
            // half-built lines.
            this.SetCartLineViewModels(viewModels);
        }

        private void SetCartLineViewModels(List<CartLineViewModel> viewModels)
        {
            foreach (var viewModel in this.cartLineViewModels)
            {
                viewModel.CartLineUpdateHandler -= this.CartLineUpdateHandler;
            }

            foreach (var viewModel in viewModels)
            {
                viewModel.CartLineUpdateHandler += this.CartLineUpdateHandler;
            }

            this.cartLineViewModels = viewModels;
        }

        /// <summary>
        /// Lines that cannot be bought or have no price stop checkout, as does a cart short of
        /// stock; each problem adds the store's message for it.
        /// </summary>
        private async Task UpdateCartProblemsAsync()
        {
            var messages = new List<string>();
            var cartLines = this.Cart?.CartLines ?? new List<CartLine>();

            // Any number of inactive or restricted lines adds just one message.
            if (cartLines.Any(o => !o.IsActive || o.IsRestricted))
            {
                messages.Add(await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCartProductCannotBePurchased, SiteMessageConstants.DefaultValueCartProductCannotBePurchased));
            }

            // Lines that need a quote are exempt from the missing-price check.
            if (cartLines.Any(o => o.Pricing == null && !o.QuoteRequired))
            {
                messages.Add(await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCartNoPriceAvailableAtCheckout, SiteMessageConstants.DefaultValueCartNoPriceAvailableAtCheckout));
            }

            if (this.Cart != null && this.Cart.HasInsufficientInventory)
            {
                // The pick-up wording is used when pick-up is selected, and the checkout wording
                // otherwise.
                messages.Add(this.isPickUpSelected
                    ? await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCartInsufficientPickupInventory, SiteMessageConstants.DefaultCartInsufficientPickupInventory)
                    : await this.websiteService.GetSiteMessage(SiteMessageConstants.NameCartInsufficientInventoryAtCheckout, SiteMessageConstants.DefaultCartInsufficientInventoryAtCheckout));
            }

            // Null, not an empty string, means no problems, and the callers test for null. For
            // example, one inactive line plus insufficient stock gives two messages joined by a
            // newline, and checkout is disabled.
            this.cartProblemsMessage = messages.Count > 0 ? string.Join("\n", messages) : null;
        }

        #endregion

        #region Screen parts

        private DefaultErrorMessageCellViewModel CreateErrorMessageCell(string message)
        {
            return new DefaultErrorMessageCellViewModel
            {
                ErrorMessage = message,
                TintColor = AppColors.InvalidColor,
                BackgroundColor = AppColors.ListBackgroundColor
            };
        }

        /// <summary>
        /// Every amount is the server's formatted text. Tax and shipping are only estimates for a
        /// signed-in user, whose ship-to is known; a guest sees the subtotal and the total only.
        /// </summary>
        private void UpdateHeader()
        {
            var header = this.headerViewModel;
            header.Title = LocalizationConstants.Keyword.OrderSummary.Localized();
            // Counts lines, not units, so three lines of quantity 5 each show 3.
            header.SubtotalTitle = string.Format(LocalizationConstants.Keyword.SubtotalItems.Localized(), this.Cart?.CartLines?.Count ?? 0);
            header.SubtotalAmount = this.Cart?.OrderSubTotalDisplay;
            header.ShouldShowTaxAndShipping = this.isAuthenticated;
            header.EstimatedTaxTitle = LocalizationConstants.Keyword.Tax.Localized();
            header.EstimatedTaxAmount = this.Cart?.TotalTaxDisplay;
            header.ShippingHandlingTitle = LocalizationConstants.Keyword.ShippingHandling.Localized();
            header.ShippingHandlingAmount = this.Cart?.ShippingAndHandlingDisplay;
            header.EstimatedTotalTitle = LocalizationConstants.Keyword.Total.Localized();
            header.EstimatedTotalAmount = this.Cart?.OrderGrandTotalDisplay;

            // A discount is shown only when there is one, with a leading minus.
            var hasDiscount = this.Cart != null && this.Cart.OrderDiscountAmount > 0;
            header.YouSavedTitle = hasDiscount ? LocalizationConstants.Keyword.YouSaved.Localized() : null;
            header.YouSavedAmount = hasDiscount ? "- " + this.Cart.OrderDiscountAmountDisplay : null;

            // Each promotion is listed with its amount as a deduction, order and shipping
            // discounts apart.
            var appliedPromotions = this.promotions?.Promotions ?? new List<Promotion>();
            header.OrderPromotionCodes = appliedPromotions
                .Where(o => !o.IsShippingDiscount)
                .Select(o => new PromotionCodeViewModel { Name = string.Format(LocalizationConstants.Keyword.PromoName.Localized(), o.Name), Value = $"- {o.AmountDisplay}" })
                .ToList();
            header.ShippingPromotionCodes = appliedPromotions
                .Where(o => o.IsShippingDiscount)
                .Select(o => new PromotionCodeViewModel { Name = string.Format(LocalizationConstants.Keyword.PromoName.Localized(), o.Name), Value = $"- {o.AmountDisplay}" })
                .ToList();

            // Surcharges come from the cart's property bag, only when the store shows them.
            header.TotalSurchargesTitle = LocalizationConstants.Keyword.TotalSurcharges.Localized();
            // Reset first so that a surcharge from an earlier load does not linger.
            header.TotalSurchargesAmount = null;
            // Shown only when the store displays surcharges, the cart has a totalFreightCharges
            // entry, and its text is not exactly "$0.00".
            if (this.appConfigurationService.CustomDisplaySurcharges && this.Cart?.Properties != null
                && this.Cart.Properties.TryGetValue("totalFreightCharges", out var freightCharges) && freightCharges != "$0.00")
            {
                header.TotalSurchargesAmount = freightCharges;
            }
        }

        private void UpdateFooter()
        {
            var hasCartLines = this.HasCartLines;
            // With no lines the footer is disabled and flagged as having no cart, while continue
            // shopping stays available.
            this.footerViewModel.IsEnabled = hasCartLines;
            this.footerViewModel.NoCartFound = !hasCartLines;
            this.footerViewModel.DisplayContinueShoppingLink = true;
            // Needs a signed-in user, a cart with lines and the cart's own CanSaveOrder flag.
            this.footerViewModel.SavedOrdersButtonVisible = this.isAuthenticated && hasCartLines && this.Cart.CanSaveOrder;
        }

        /// <summary>
        /// A user who buys through requisitions submits one instead of checking out. A guest may
        /// press checkout and is then asked to sign in.
        /// </summary>
        private void UpdateButtons()
        {
            this.CheckoutButtonTitle = this.Cart != null && this.Cart.CanRequisition
                ? LocalizationConstants.Keyword.SubmitRequisition.Localized()
                : LocalizationConstants.Keyword.Checkout.Localized();
            // Enabled only for a cart with lines and no blocking problems, as set by
            // UpdateCartProblemsAsync.
            this.IsCheckoutEnabled = this.HasCartLines && this.cartProblemsMessage == null;

            this.RequestQuoteButtonTitle = this.isSalesPerson
                ? LocalizationConstants.Keyword.CreateAQuote.Localized()
                : LocalizationConstants.Keyword.RequestQuote.Localized();
            // Hidden for guests, for carts without lines, for carts that cannot request a quote
            // and for carts awaiting approval.
            this.IsRequestQuoteVisible = this.isAuthenticated && this.HasCartLines && this.Cart.CanRequestQuote && !this.Cart.IsAwaitingApproval;
        }

        private void UpdateSections()
        {
            var sectionViewModels = new MvxObservableCollection<CellGroupViewModel>();

            // The fulfillment section appears only when the cart has lines and the choice is
            // allowed. OptionId 0 is shipping and 1 is pick-up.
            if (this.HasCartLines && this.canChooseFulfillmentMethod)
            {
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
                // The lambda captures this cell, so the handler can flip it and, on failure, flip
                // the same cell back.
                fulfillmentMethodCell.ActionLink = new MvxAsyncCommand(() => this.SwitchFulfillmentMethodAsync(fulfillmentMethodCell));

                var fulfillmentCells = new MvxObservableCollection<object> { fulfillmentMethodCell };
                if (this.isPickUpSelected)
                {
                    // The pick-up warehouse comes from the cached session, which can be null, and
                    // is passed to the helper as it is.
                    fulfillmentCells.Add(PickUpLocationAddressHelper.CreatePickUpLocationViewModel(this.platformService, this.mapService, this.sessionService.CurrentSession?.PickUpWarehouse, false, false));
                }

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShipToPickUp.Localized().ToUpper(),
                    Cells = fulfillmentCells
                });
            }

            if (this.HasCartLines)
            {
                var lineCells = new MvxObservableCollection<object>();
                // The problem message heads the line section, so it shows above the lines it
                // refers to.
                if (this.cartProblemsMessage != null)
                {
                    lineCells.Add(this.CreateErrorMessageCell(this.cartProblemsMessage));
                }

                lineCells.AddRange(this.cartLineViewModels);

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = string.Format(LocalizationConstants.Keyword.CartContentsItems.Localized(), this.Cart.CartLines.Count).ToUpper(),
                    Cells = lineCells
                });
            }

            // A new group object is assigned on every call so the view rebinds the whole list.
            this.Sections = new ListViewGroupViewModel
            {
                HeaderViewModel = this.headerViewModel,
                SectionViewModels = sectionViewModels,
                FooterViewModel = this.footerViewModel
            };
        }

        #endregion

        #region Lines

        /// <summary>
        /// async void because it handles an event. Only a CartLine sender triggers an update, and
        /// any other sender is ignored.
        /// </summary>
        private async void CartLineUpdateHandler(object sender, EventArgs e)
        {
            if (sender is CartLine cartLine)
            {
                await this.UpdateCartLineAsync(cartLine);
            }
        }

        /// <summary>
        /// A quantity of zero removes the line. The server may round the quantity (for example to
        /// a multiple of the unit), which the user is told about.
        /// </summary>
        private async Task UpdateCartLineAsync(CartLine cartLine)
        {
            // A zero or negative quantity goes through the delete path, which also checks the
            // connection.
            if (cartLine.QtyOrdered <= 0)
            {
                await this.DeleteCartLineFromCartAsync(cartLine);
                return;
            }

            // LoadCartAsync at the end lowers IsLoading again.
            this.IsLoading = true;

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventUpdateCartLine, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyCartId, this.Cart?.Id)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, cartLine.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber)));

            // A null result means the update failed.
            var updatedCartLine = await this.cartLineService.UpdateCartLine(cartLine);
            if (updatedCartLine == null)
            {
                this.DisplayDataErrorPopup();
            }
            else if (updatedCartLine.IsQtyAdjusted)
            {
                var adjustmentMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddToCartQuantityAdjusted, SiteMessageConstants.DefaultValueAddToCartQuantityAdjusted);
                this.platformService.DisplayToast(adjustmentMessage);
            }

            // Reloaded after a failure too, so the line shows the server's quantity again.
            await this.LoadCartAsync();
        }

        private async Task DeleteCartLineAsync(CartLineViewModel cartLineViewModel)
        {
            // Without a view model or its line there is nothing to delete.
            if (cartLineViewModel?.CartLine == null)
            {
                return;
            }

            await this.DeleteCartLineFromCartAsync(cartLineViewModel.CartLine);
        }

        private async Task DeleteCartLineFromCartAsync(CartLine cartLine)
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Left raised here; the closing LoadCartAsync lowers it.
            this.IsLoading = true;

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventRemoveCartLine, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyCartId, this.Cart?.Id)
                .WithProperty(AnalyticsConstants.EventPropertyProductNumber, cartLine.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber)));

            var isDeleted = await this.cartLineService.DeleteCartLine(cartLine);
            if (!isDeleted)
            {
                this.DisplayDataErrorPopup();
            }

            // Read again either way, so a line the server kept comes back into view.
            await this.LoadCartAsync();
        }

        private void SelectCartLine(CartLineViewModel cartLineViewModel)
        {
            var cartLine = cartLineViewModel?.CartLine;
            // A line without a product id cannot open a product page and is ignored.
            if (cartLine?.ProductId == null)
            {
                return;
            }

            // Not awaited. The detail screen gets a Product that carries only the id and the URL
            // segment.
            this.navigationService.Navigate<ProductDetailViewModel, Product>(new Product
            {
                Id = cartLine.ProductId.Value,
                UrlSegment = cartLine.ProductUri
            });
        }

        private async Task PresentWarehouseInventoryAsync(WarehouseInventoryViewParameters parameters)
        {
            await this.ProductWarehouseInventoryViewModel.PresentWarehouseInventory(parameters);
        }

        /// <summary>
        /// The session's fulfillment method is patched on a copy, so the cached session stays as it
        /// was if the server refuses; the cart is read again because shipping changes with it.
        /// </summary>
        private async Task SwitchFulfillmentMethodAsync(RadioOptionsCellViewModel fulfillmentMethodCell)
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // The cached session is used before the server is asked.
            var session = this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession();
            // Clone returns an object. Anything that is not a Session stops the switch with
            // nothing changed.
            if (!(session?.Clone() is Session sessionClone))
            {
                return;
            }

            // The cell flips before the server call so the choice responds at once. The new choice
            // is then read back from SecondOption.
            fulfillmentMethodCell.SwitchOption();
            var isPickUp = fulfillmentMethodCell.SecondOption.IsOn;
            sessionClone.FulfillmentMethod = isPickUp ? FulfillmentMethodType.Pickup.Description() : FulfillmentMethodType.Ship.Description();

            this.IsLoading = true;
            // A null result from PatchSession means the server refused the change.
            if (await this.sessionService.PatchSession(sessionClone) == null)
            {
                // The switch goes back to what the session still holds.
                fulfillmentMethodCell.SwitchOption();
                this.IsLoading = false;
                this.DisplayDataErrorPopup();
                return;
            }

            // On success the reload rebuilds the sections from the updated session, which replaces
            // this cell.
            await this.LoadCartAsync();
        }

        #endregion

        #region Checkout, requisition and quote

        /// <summary>
        /// Needs a connection and a signed-in user. A store with its own checkout page opens it
        /// instead; otherwise the native checkout runs and, once the order is placed, the cart is
        /// read again or the Shop tab is shown.
        /// </summary>
        private async Task CheckoutAsync()
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Sign-in is checked live here rather than through isAuthenticated, which holds the
            // state of the last load.
            if (!await this.authenticationService.IsAuthenticatedAsync())
            {
                await this.DisplayNotSignedInAlert(LocalizationConstants.Keyword.SignInBeforeCheckout.Localized(), TabIndex.Cart, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, false);
                return;
            }

            if (!this.IsCheckoutEnabled)
            {
                return;
            }

            // Requisition users go through SubmitRequisitionAsync and never reach the checkout
            // event or the checkout URL.
            if (this.Cart.CanRequisition)
            {
                await this.SubmitRequisitionAsync();
                return;
            }

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventBeginCheckout, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyCartId, this.Cart.Id)
                .WithProperty(AnalyticsConstants.EventPropertyValue, this.Cart.OrderGrandTotal.ToString()));

            // A non-empty checkout URL wins over native checkout. If GetAuthorizedURL returns
            // null, the data error popup shows instead.
            var checkoutUrl = await this.appConfigurationService.CheckoutUrl();
            if (!string.IsNullOrEmpty(checkoutUrl))
            {
                var url = await this.websiteService.GetAuthorizedURL(checkoutUrl);
                if (url != null)
                {
                    this.platformService.DisplayUrl(url);
                }
                else
                {
                    this.DisplayDataErrorPopup();
                }

                return;
            }

            // Reset before navigating, because checkout reads and sets these flags on this
            // instance.
            this.IsAcceptQuote = false;
            this.ShouldGoToShop = false;
            // For example, a cart whose two lines include one that needs a quote sets the flag to
            // true, and checkout then orders only the other line.
            this.ShouldRemoveCartLinesQuoteRequired = this.Cart.CartLines.Any(o => o.QuoteRequired);

            // Awaits a CheckoutResult. A null result or one not completed leaves the cart as it
            // is, with no reload.
            var result = await this.navigationService.Navigate<CartViewModel, CheckoutResult>(typeof(CheckoutViewModel), this);
            if (result != null && result.IsCompleted)
            {
                if (this.ShouldGoToShop)
                {
                    await this.GotoShopAfterOrder();
                }
                else
                {
                    await this.RefreshAfterOrder();
                }
            }
        }

        /// <summary>
        /// Sends the cart for approval; the confirmation screen then calls back to reload the cart
        /// or to go shopping.
        /// </summary>
        private async Task SubmitRequisitionAsync()
        {
            // The status is changed on a clone, so the Cart on screen keeps its status if the
            // update fails.
            if (!(this.Cart.Clone() is Cart requisition))
            {
                return;
            }

            requisition.Status = CartStatus.Requisition.ToString();

            // Raised and lowered here directly, since this path does not end with LoadCartAsync.
            this.IsLoading = true;
            var submittedRequisition = await this.cartService.UpdateCart(requisition);
            this.IsLoading = false;

            if (submittedRequisition == null)
            {
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            await this.navigationService.Navigate<RequisitionConfirmationViewModel, CartViewModel>(this);
        }

        /// <summary>
        /// Needs a connection and lines. Sign-in is not checked here, but UpdateButtons shows the
        /// button only to signed-in users.
        /// </summary>
        private async Task RequestQuoteAsync()
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            if (this.Cart == null || !this.HasCartLines)
            {
                return;
            }

            await this.navigationService.Navigate<QuoteRequestViewModel, Cart>(this.Cart);
        }

        #endregion

        #region Footer actions

        private void ContinueShopping()
        {
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventContinueShopping, this.ScreenName));
            // Only switches tabs; the cart is left as it is.
            this.platformService.ShowTab(TabIndex.Shop);
        }

        /// <summary>
        /// Lists belong to a user, so a guest is asked to sign in first.
        /// </summary>
        private async Task AddCartToListAsync()
        {
            if (!this.HasCartLines)
            {
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            if (!await this.authenticationService.IsAuthenticatedAsync())
            {
                await this.DisplayNotSignedInAlert(LocalizationConstants.Keyword.PleaseSignInBeforeAddingToList.Localized(), TabIndex.Cart, BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection, true);
                return;
            }

            // Copies only the product, quantity and unit of measure of each line.
            var wishListAddToCartCollection = new WishListAddToCartCollection
            {
                WishListLines = this.Cart.CartLines.Select(o => new AddCartLine
                {
                    ProductId = o.ProductId,
                    QtyOrdered = o.QtyOrdered,
                    UnitOfMeasure = o.UnitOfMeasure
                }).ToList()
            };

            // The helper takes over from here with the collection and the services it needs.
            await WishListAddToHelper.SetupAddToListPresentation(
                wishListAddToCartCollection,
                this.settingsService,
                this.navigationService,
                this.wishListService,
                this.platformService,
                this.websiteService);
        }

        private async Task ClearCartAsync()
        {
            if (!this.HasCartLines)
            {
                return;
            }

            // Asks first; any answer other than OK leaves the cart untouched.
            var answer = await this.platformService.DisplayAlertAsync(
                LocalizationConstants.Keyword.ClearCart.Localized(),
                LocalizationConstants.Keyword.ClearAllItemsInCart.Localized(),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized());
            if (answer != AlertAction.Ok)
            {
                return;
            }

            // Checked after the confirmation, so the offline popup appears only once the user has
            // chosen to clear.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;
            var isDeleted = await this.cartService.DeleteCart(this.Cart.Id);
            if (isDeleted)
            {
                this.platformService.DisplayToast(LocalizationConstants.Keyword.CartDeleted.Localized());
            }
            else
            {
                var failMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameDeleteCart, SiteMessageConstants.DefaultValueDeleteCartFail);
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), failMessage, LocalizationConstants.Keyword.OK.Localized());
            }

            // Reloaded after both outcomes, which also lowers IsLoading.
            await this.LoadCartAsync();
        }

        /// <summary>
        /// The current cart becomes a saved order and the user gets a new, empty cart.
        /// </summary>
        private async Task SaveOrderAsync()
        {
            // Saving needs a signed-in user and a cart with lines.
            if (!this.HasCartLines || !this.isAuthenticated)
            {
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // As with requisitions, the status changes on a clone, so the shown cart is left alone
            // if saving fails.
            if (!(this.Cart.Clone() is Cart savedOrder))
            {
                return;
            }

            savedOrder.Status = CartStatus.Saved.ToString();

            this.IsLoading = true;
            var result = await this.cartService.UpdateCart(savedOrder);
            if (result != null)
            {
                // Sets the saved-orders reload flag in the shared navigation state.
                this.navigationState.Set(CoreConstants.SavedOrdersShouldReloadKey, true);
                this.platformService.DisplayToast(LocalizationConstants.Keyword.OrderSaved.Localized());
            }
            else
            {
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorSavingOrder.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }

            // Reloaded after both outcomes, which also lowers IsLoading.
            await this.LoadCartAsync();
        }

        private void ShowSavedOrders()
        {
            // Reached from the overflow menu item added only for signed-in users. The navigation
            // is not awaited.
            this.navigationService.Navigate(typeof(SavedOrdersViewModel));
        }

        #endregion
    }
}
