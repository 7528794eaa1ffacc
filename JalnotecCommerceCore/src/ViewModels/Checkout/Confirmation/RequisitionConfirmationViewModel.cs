/*
 * Backs the confirmation screen shown after a requisition is submitted from the cart, with Prepare
 * storing an optional parent CartViewModel. The title, button caption and site-defined message are
 * filled by ReloadLocalization. Both exit paths share the same steps: they refresh the cart, close
 * this view model through the navigation service and then notify the parent. The close command and
 * Cancel ask the parent to refresh itself, while the continue command sends it to shopping. With
 * no parent set, the screen still refreshes the cart and closes, but no follow-up runs.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Cart;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Jalnotec.Commerce.Core.Services.Constants;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation
{
    public class RequisitionConfirmationViewModel : ViewModelBase<CartViewModel>
    {
        private readonly ICartService cartService;
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// Stored by Prepare and may be null, which Close and Continue check before notifying it.
        /// </summary>
        private CartViewModel parentViewModel;

        public RequisitionConfirmationViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService,
            IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, 
            ILocalStorageService localStorageService, ICartService cartService, IAuthenticationService authenticationService, 
            ISettingsService settingsService) : base(websiteService, appConfigurationService, 
                trackingService, clientService, deviceService, networkService, platformService, navigationService, 
                cartLineService, localStorageService, settingsService)
        {
            this.cartService           = cartService;
            this.authenticationService = authenticationService;
        }

        public override void Prepare(CartViewModel viewModel)
        {
            base.Prepare();
            this.parentViewModel = viewModel; 
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title               = LocalizationConstants.Keyword.RequisitionConfirmation.Localized();
            // ContinueButtonTitle on the next line is assigned only after this site-message lookup
            // completes, since it follows the await.
            this.InfoValue			 = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameRequisitionConfirmationSuccessMessage, SiteMessageConstants.DefaultRequisitionConfirmationSuccessMessage);
            this.ContinueButtonTitle = LocalizationConstants.Keyword.ContinueShopping.Localized();
        }
        
        private MvxAsyncCommand closeCommand;
        public MvxAsyncCommand CloseCommand
        {
            get
            {
                // Created lazily on first read and reused for every later read.
                this.closeCommand = this.closeCommand ?? (new MvxAsyncCommand(Close));
                return this.closeCommand;
            }
        }

        /// <summary>
        /// Shared by Close and Continue. It awaits the authentication check and then reloads the
        /// current cart before the screen is dismissed.
        /// </summary>
        private async Task CartRefresh()
        {
            await this.authenticationService.IsAuthenticatedAsync();
            await this.cartService.GetCurrentCart(true, false, false, false, false, false);
        }

        /// <summary>
        /// Sends a cancel through the same path as the close command, so dismissing still refreshes
        /// the cart and notifies the parent.
        /// </summary>
        protected override async void Cancel()
        {
            await this.Close();
        }

        /// <summary>
        /// Order matters here: the cart is reloaded before this screen closes, and the parent's
        /// RefreshAfterOrder runs only after the close has completed.
        /// </summary>
        private async Task Close()
        {
            await this.CartRefresh();
            await this.navigationService.Close(this);

            if (this.parentViewModel != null)
            {
                await this.parentViewModel.RefreshAfterOrder();
            }
        }

        private MvxAsyncCommand continueCommand;
        public MvxAsyncCommand ContinueCommand
        {
            get
            {
                this.continueCommand = this.continueCommand ?? (new MvxAsyncCommand(this.Continue));
                return this.continueCommand;
            }
        }

        /// <summary>
        /// Follows the same sequence as Close, except that the parent receives GotoShopAfterOrder
        /// instead of refreshing in place.
        /// </summary>
        private async Task Continue()
        {
            await this.CartRefresh();
            await this.navigationService.Close(this);

            if (this.parentViewModel != null)
            {
                await this.parentViewModel.GotoShopAfterOrder();
            }
        }

        private string continueButtonTitle;
        public string ContinueButtonTitle
        {
            get => this.continueButtonTitle;
            set
            {
                this.continueButtonTitle = value;
                this.RaisePropertyChanged(() => this.ContinueButtonTitle);
            }
        }

        private string infoValue;
        public string InfoValue
        {
            get => this.infoValue;
            set
            {
                this.infoValue = value;
                this.RaisePropertyChanged(() => this.InfoValue);
            }
        }
    }
}
