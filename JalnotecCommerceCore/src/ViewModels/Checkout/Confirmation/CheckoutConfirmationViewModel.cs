/*
 * Drives the order-confirmation screen shown inside checkout once an order is placed. Prepare
 * receives the parent CheckoutViewModel, and Initialize fills the localized captions and the
 * site-defined success message. The bound ContinueCommand refreshes the cart and then hands
 * control back to the parent to close the checkout flow. Prepare must run before ContinueCommand
 * executes, because Continue calls into the stored parent directly.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System.Threading.Tasks;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.ViewModels.Cart;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Confirmation
{
    public class CheckoutConfirmationViewModel : ViewModelBase<CheckoutViewModel>
    {
        private readonly ICartService cartService;
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// Set by Prepare and used by Continue to close the checkout flow once the user moves on.
        /// </summary>
        private CheckoutViewModel parentViewModel;

        public CheckoutConfirmationViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService,
            IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService,
            ICartService cartService, IAuthenticationService authenticationService, ISettingsService settingsService) : base(websiteService, appConfigurationService, 
                trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.cartService           = cartService;
            this.authenticationService = authenticationService;
        }

        public override void Prepare(CheckoutViewModel checkoutViewModel)
        {
            base.Prepare();

            this.parentViewModel = checkoutViewModel; 
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // ReloadLocalization is async void, so this call returns at its first pending await.
            // The two keyword captions are already set by then, while InfoValue is filled later
            // and reaches the view through its change notification.
            this.ReloadLocalization();
        }
        
        private MvxAsyncCommand continueCommand;
        public MvxAsyncCommand ContinueCommand
        {
            get
            {
                // Created lazily on first read and reused, so every binding gets the same command
                // instance.
                this.continueCommand = this.continueCommand ?? (new MvxAsyncCommand(this.Continue));
                return continueCommand;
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

        private string orderNumberInfoValue;
        public string OrderNumberInfoValue
        {
            get => this.orderNumberInfoValue;
            set
            {
                this.orderNumberInfoValue = value;
                this.RaisePropertyChanged(() => this.OrderNumberInfoValue);
            }
        }
        
        private string orderNumber;
        public string OrderNumber
        {
            get => this.orderNumber;
            set
            {
                this.orderNumber = value;
                this.RaisePropertyChanged(() => this.OrderNumber);
            }
        }

        /// <summary>
        /// Awaits the authentication check and then the current-cart reload, one after the other.
        /// The parent is asked to close only after both have completed, so the close never runs
        /// ahead of the cart reload.
        /// </summary>
        private async Task Continue()
        {
            await this.authenticationService.IsAuthenticatedAsync();
            await this.cartService.GetCurrentCart(true, false, false, false, false, false);

            await this.parentViewModel.CloseAfterOrder();
        }

        /// <summary>
        /// The two keyword captions are assigned synchronously. The info text is a site message
        /// looked up by name, with the default-message constant passed alongside that name.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            this.OrderNumberInfoValue = LocalizationConstants.Keyword.YourOrderNumber.Localized();
            this.ContinueButtonTitle  = LocalizationConstants.Keyword.ContinueShopping.Localized();
            this.InfoValue            = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppOrderConfirmationSuccessMessage, SiteMessageConstants.DefaultMobileAppOrderConfirmationSuccessMessage);
        }
    }
}
