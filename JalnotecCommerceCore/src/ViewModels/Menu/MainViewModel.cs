/*
 * Drives the app's main tabbed screen: it creates the tab pages, opens the tab asked for by its
 * parameter once, and exposes whether checkout exists and whether the cart is empty. Prepare
 * stores the parameter. Initialize then loads the checkout flag and the requested tab on Android,
 * followed by product settings and frequently used site messages. On iOS the same tab setup runs
 * from the first ViewAppearing instead. Cart emptiness is forwarded from the cart service's event
 * as a property change. A sign-out caused by an expired refresh token sends the user to sign-in
 * when the storefront requires sign-in to browse.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.API.Services.Messages;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using BillToShipToSelectionMode = Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation.BillToShipToSelectionMode;

namespace Jalnotec.Commerce.Core.ViewModels.Menu
{
    public class MainViewModel : ViewModelBase<MainViewModelParameter>
    {
        /// <summary>
        /// Tab request from navigation; it is set to null once its tab has been shown, so it is
        /// applied only once.
        /// </summary>
        private MainViewModelParameter parameter;
        private readonly ICartService cartService;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Token for the sign-out subscription; disposing it ends the subscription, which
        /// DoUserSignedOutHandler does after the first expired-token message.
        /// </summary>
        private MvxSubscriptionToken userSignedOutToken;
        private readonly ISettingsService settingsService;
        private readonly IAuthenticationService authenticationService;
        /// <summary>
        /// Null until the app configuration has been asked whether checkout is available.
        /// </summary>
        private bool? hasCheckout;
        /// <summary>
        /// Null until LoadSettingsAsync has run, and never null afterwards.
        /// </summary>
        private ProductSettings productSettings;
        private int currentTab;
        /// <summary>
        /// Makes the iOS tab setup run on the first ViewAppearing only.
        /// </summary>
        private bool isFirstLoad = true;
        public MainViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ICartService cartService, IMvxMessenger messenger, ISettingsService settingsService, IAuthenticationService authenticationService, ILocalStorageService localStorageService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.cartService = cartService;
            // Forwards cart emptiness changes to bindings; the handler is detached again in
            // ViewDestroy.
            this.cartService.IsCartEmptyPropertyChanged += this.CartServiceIsCartEmptyPropertyChanged;
            this.messenger = messenger;
            this.settingsService = settingsService;
            this.authenticationService = authenticationService;
        }

        public bool? HasCheckout
        {
            get { return this.hasCheckout; }
            private set
            {
                this.hasCheckout = value;
                this.RaisePropertyChanged(() => this.HasCheckout);
            }
        }

        /// <summary>
        /// Read straight from the shared cart service, so it needs no backing field; changes arrive
        /// through CartServiceIsCartEmptyPropertyChanged.
        /// </summary>
        public bool IsCartEmpty => this.cartService.IsCartEmpty;

        private void CartServiceIsCartEmptyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(() => this.IsCartEmpty);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // This timed span ends in ViewAppeared, so it measures from initialization until the
            // view is shown.
            Profiler.Start("Core > MainViewModel > Initialize to ViewAppeared");

            this.userSignedOutToken = this.messenger.Subscribe<UserSignedOutMessage>(this.UserSignedOutHandler);

            // On Android the checkout flag and the requested tab are handled here; iOS does the
            // same in SetupIOSBottomNavigation when the view first appears.
            if (deviceService.IsAndroid)
            {
                this.IsLoading = true;

                var hasCheckout = await this.appConfigurationService.HasCheckout();
                this.HasCheckout = hasCheckout;

                if (parameter != null)
                {
                    this.platformService.ShowTab(parameter.SelectedTab);
                    // Cleared so the requested tab is shown only once.
                    parameter = null;
                }

                this.IsLoading = false;
            }

            await this.LoadSettingsAsync();

            await this.LoadSiteMessagesThatAreUsedOften();
        }

        private async Task LoadSettingsAsync()
        {
            var settings = await this.GetProductSettings();

            // Falls back to default settings, so later reads such as StorefrontAccess in
            // DoUserSignedOutHandler always have an object to check.
            this.productSettings = settings ?? new ProductSettings();
        }

        public override void Prepare(MainViewModelParameter parameter)
        {
            // Stored for Initialize or SetupIOSBottomNavigation, whichever of the two selects the
            // tab.
            this.parameter = parameter;
        }

        public override void ViewAppearing()
        {
            Profiler.Start("Core > MainViewModel > ViewAppearing");

            base.ViewAppearing();

            // Started without awaiting, so ViewAppearing returns before the checkout flag has
            // loaded.
            this.SetupIOSBottomNavigation();

            Profiler.Stop("Core > MainViewModel > ViewAppearing");
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            Profiler.Stop("Core > MainViewModel > Initialize to ViewAppeared");
        }

        /// <summary>
        /// Packs the tab id as text under the key Tab for the view model being navigated to; for
        /// example, tabId 2 gives Tab = "2".
        /// </summary>
        private static IMvxBundle MakeBundle(int tabId)
        {
            var parameter = new Dictionary<string, string> { { "Tab", tabId.ToString() } };
            return new MvxBundle(parameter);
        }

        private async Task SetupIOSBottomNavigation()
        {
            // Resize not called on iOS
            // https://github.com/MvvmCross/MvvmCross/issues/4021
            if (deviceService.IsIOS && this.isFirstLoad)
            {
                this.isFirstLoad = false;
                this.IsLoading = true;

                // Creates the three fixed tab pages in this order; the cart page is added further
                // down, and only when checkout exists.
                this.navigationService.Navigate(typeof(ShopViewModel));
                this.navigationService.Navigate(typeof(SearchLandingViewModel));
                this.navigationService.Navigate(typeof(AccountViewModel));

                if (parameter != null)
                {
                    // Only a tab that already exists can be shown here. A Cart request waits until
                    // the cart page is created, and it stays unused if checkout is off.
                    if (parameter.SelectedTab == TabIndex.Shop ||
                        parameter.SelectedTab == TabIndex.Search ||
                        parameter.SelectedTab == TabIndex.Account)
                    {
                        this.platformService.ShowTab(parameter.SelectedTab);
                        parameter = null;
                    }
                }

                var hasCheckout = await this.appConfigurationService.HasCheckout();
                this.HasCheckout = hasCheckout;

                if (this.hasCheckout.Value)
                {
                    this.navigationService.Navigate(typeof(CartViewModel));

                    if (parameter != null && parameter.SelectedTab == TabIndex.Cart)
                    {
                        this.platformService.ShowTab(parameter.SelectedTab);
                        parameter = null;
                    }

                    // Fetches the current cart once the cart tab exists.
                    this.ReloadCart();
                }

                this.IsLoading = false;
            }
        }

        public void ShowSearch(int tabId)
        {
            // Each Show method records the tab id and hands it to the page in a bundle; for
            // example, ShowCart(3) navigates to CartViewModel with Tab = "3".
            this.currentTab = tabId;
            this.navigationService.Navigate<SearchLandingViewModel>(MakeBundle(tabId));
        }

        public void ShowAccount(int tabId)
        {
            this.currentTab = tabId;
            this.navigationService.Navigate<AccountViewModel>(MakeBundle(tabId));
        }

        public void ShowCart(int tabId)
        {
            this.currentTab = tabId;
            this.navigationService.Navigate<CartViewModel>(MakeBundle(tabId));
        }

        public void ShowShop(int tabId)
        {
            this.currentTab = tabId;
            this.navigationService.Navigate<ShopViewModel>(MakeBundle(tabId));
        }

        public void GoBack()
        {
            this.navigationService.Close(this);
        }

        /// <summary>
        /// Checks authentication first and then fetches the current cart. Both results are
        /// discarded here, so any effect comes through the services' own state.
        /// </summary>
        public async void ReloadCart()
        {
            await this.authenticationService.IsAuthenticatedAsync();

            await this.cartService.GetCurrentCart();
        }

        /// <summary>
        /// This async void wrapper fits the messenger's callback shape; the awaitable work is in
        /// DoUserSignedOutHandler.
        /// </summary>
        private async void UserSignedOutHandler(UserSignedOutMessage userSignedOutMessage)
        {
            await DoUserSignedOutHandler(userSignedOutMessage);
        }

        protected async Task DoUserSignedOutHandler(UserSignedOutMessage userSignedOutMessage)
        {
            // Acts only on sign-outs caused by an expired refresh token; a null message or any
            // other sign-out is ignored.
            if (userSignedOutMessage != null && userSignedOutMessage.IsRefreshTokenExpired)
            {
                // Unsubscribes, so later sign-out messages no longer reach this view model.
                if (this.userSignedOutToken != null)
                {
                    this.userSignedOutToken.Dispose();
                    this.userSignedOutToken = null;
                }

                // Settings may not be loaded yet if the message arrives before Initialize has
                // reached LoadSettingsAsync.
                if (this.productSettings == null)
                {
                    await this.LoadSettingsAsync();
                }

                // Sign-in is forced only when browsing itself requires sign-in; otherwise the user
                // stays where they are.
                if (this.productSettings != null && this.productSettings.StorefrontAccess == StorefrontAccessConstants.SignInRequiredToBrowse)
                {
                    var authenticationParameter = new AuthenticationParameter
                    {
                        DomainSelectButtonVisible = true,
                        BillToShipToSelectionModeAfterSignIn = BillToShipToSelectionMode.RestrictedLoginBillToShipToSelection,
                        SelectedTabAfterSignIn = TabIndex.Shop,
                    };

                    await navigationService.Navigate<AuthenticationParameter>(typeof(SignInViewModel), authenticationParameter, MakeResetStackParameter());
                }
            }
        }

        private async Task LoadSiteMessagesThatAreUsedOften()
        {
            // Each result is written to a static field of SiteMessageConstants, so it is shared
            // app-wide. Each lookup passes its own default value, and the four requests run one
            // after another.
            SiteMessageConstants.ValuePricingSignInForPrice = await this.websiteService.GetSiteMessage(SiteMessageConstants.NamePricingSignInForPrice, SiteMessageConstants.DefaultValuePricingSignInForPrice);
            SiteMessageConstants.ValuePricingZeroPriceMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NamePricingZeroPriceMessage, SiteMessageConstants.DefaultValuePricingZeroPriceMessage);
            SiteMessageConstants.ValueRealTimePricingLoadFail = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameRealTimePricingLoadFail, SiteMessageConstants.DefaultValueRealTimePricingLoadFail);
            SiteMessageConstants.ValueRealTimeInventoryLoadFail = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameRealTimeInventoryLoadFail, SiteMessageConstants.DefaultValueRealTimeInventoryLoadFail);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The cart event handler is detached only when the view is finishing, so a destroy
            // that is not final keeps receiving cart changes.
            if (viewFinishing)
            {
                this.cartService.IsCartEmptyPropertyChanged -= this.CartServiceIsCartEmptyPropertyChanged;
            }

            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// Fetches the cached site messages again after a localization reload.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            await this.LoadSiteMessagesThatAreUsedOften();
        }
    }
}
