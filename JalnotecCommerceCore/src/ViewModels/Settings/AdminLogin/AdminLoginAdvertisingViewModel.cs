/*
 * Runs the welcome page of a test store, which offers content administrators a sign-in and offers
 * everyone else a way on to the storefront. ReloadLocalization fills the button texts from the
 * app's own localization and fills the header and description from store site messages.
 * AdminLoginCommand opens the admin sign-in screen when online, and ViewStorefrontCommand just
 * closes this page.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin
{
    /// <summary>
    /// Welcome page of a test store: it explains that content administrators can sign in to
    /// preview their content changes, and lets the user either do so or go on to the storefront.
    /// </summary>
    public class AdminLoginAdvertisingViewModel : ViewModelBase
    {
        /// <summary>
        /// These are bound by the view and set only in ReloadLocalization.
        /// </summary>
        private string headerText;
        private string descriptionText;
        private string adminLoginButtonText;
        private string viewStorefrontButtonText;
        private MvxAsyncCommand adminLoginCommand;
        private MvxAsyncCommand viewStorefrontCommand;

        public AdminLoginAdvertisingViewModel(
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
        }

        public string HeaderText
        {
            get => this.headerText;
            set
            {
                this.headerText = value;
                this.RaisePropertyChanged(() => this.HeaderText);
            }
        }

        public string DescriptionText
        {
            get => this.descriptionText;
            set
            {
                this.descriptionText = value;
                this.RaisePropertyChanged(() => this.DescriptionText);
            }
        }

        public string AdminLoginButtonText
        {
            get => this.adminLoginButtonText;
            set
            {
                this.adminLoginButtonText = value;
                this.RaisePropertyChanged(() => this.AdminLoginButtonText);
            }
        }

        public string ViewStorefrontButtonText
        {
            get => this.viewStorefrontButtonText;
            set
            {
                this.viewStorefrontButtonText = value;
                this.RaisePropertyChanged(() => this.ViewStorefrontButtonText);
            }
        }

        /// <summary>
        /// Both commands are created on first read and then reused.
        /// </summary>
        public MvxAsyncCommand AdminLoginCommand => this.adminLoginCommand = this.adminLoginCommand ?? new MvxAsyncCommand(this.AdminLogin);

        public MvxAsyncCommand ViewStorefrontCommand => this.viewStorefrontCommand = this.viewStorefrontCommand ?? new MvxAsyncCommand(this.ViewStorefront);

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            // The button texts come from the app's own strings, so they are set before the site
            // messages, which need a store call.
            this.AdminLoginButtonText = LocalizationConstants.Keyword.AdminLogin.Localized();
            this.ViewStorefrontButtonText = LocalizationConstants.Keyword.ViewStorefront.Localized();
            // Each message name is passed together with a default text. The two calls are awaited
            // in turn, so the description is set after the header.
            this.HeaderText = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAdminLoginAdvertisingTitle, SiteMessageConstants.DefaultMobileAppAdminLoginAdvertisingTitle);
            this.DescriptionText = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAdminLoginAdvertisingDescription, SiteMessageConstants.DefaultMobileAppAdminLoginAdvertisingDescription);
        }

        private async Task AdminLogin()
        {
            // Checked before navigating, so an offline device gets the popup instead of a sign-in
            // screen that could not reach the store.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Passes an empty AuthenticationParameter and opens the sign-in screen on top of this
            // page.
            await this.navigationService.Navigate<AuthenticationParameter>(typeof(AdminLoginViewModel), new AuthenticationParameter());
        }

        private async Task ViewStorefront()
        {
            // Closing returns to the screen beneath this page; nothing else is done here.
            await this.navigationService.Close(this);
        }
    }
}
