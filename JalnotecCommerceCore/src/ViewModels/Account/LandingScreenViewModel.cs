/*
 * Shows the welcome page for a store where browsing needs sign-in, and sends the user either to
 * sign-in or to domain selection. Prepare keeps the navigation parameter, and Initialize sets the
 * logo and decides whether the change-domain button appears. ReloadLocalization supplies all
 * visible text, including a description read from the store's site messages. Both commands check
 * connectivity first and show the offline popup instead of navigating when the device is offline.
 * The sign-in command forwards the caller's tab choice and the change-domain availability, so the
 * sign-in screen matches what this page offered.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    /// <summary>
    /// Welcome page of a store that lets nobody browse without signing in. It offers sign-in and,
    /// unless the app is built for one fixed store, a way to connect another store.
    /// </summary>
    public class LandingScreenViewModel : ViewModelBase<LandingScreenModelParameter>
    {
        /// <summary>
        /// Kept from Prepare and read only when signing in. It may be null, in which case SignIn
        /// falls back to the Shop tab.
        /// </summary>
        private LandingScreenModelParameter parameter;
        private string logoImagePath;
        private string headerText;
        private string descriptionText;
        private string signInButtonText;
        private string changeDomainButtonText;
        /// <summary>
        /// Set once in Initialize from the app configuration, and passed to the sign-in screen as
        /// DomainSelectButtonVisible.
        /// </summary>
        private bool isChangeDomainAvailable;
        private MvxAsyncCommand signInCommand;
        private MvxAsyncCommand changeDomainCommand;

        public LandingScreenViewModel(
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

        public string LogoImagePath
        {
            get => this.logoImagePath;
            set
            {
                this.logoImagePath = value;
                this.RaisePropertyChanged(() => this.LogoImagePath);
            }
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

        public string SignInButtonText
        {
            get => this.signInButtonText;
            set
            {
                this.signInButtonText = value;
                this.RaisePropertyChanged(() => this.SignInButtonText);
            }
        }

        public string ChangeDomainButtonText
        {
            get => this.changeDomainButtonText;
            set
            {
                this.changeDomainButtonText = value;
                this.RaisePropertyChanged(() => this.ChangeDomainButtonText);
            }
        }

        /// <summary>
        /// False when the store address is fixed by the app's configuration.
        /// </summary>
        public bool IsChangeDomainAvailable
        {
            get => this.isChangeDomainAvailable;
            set
            {
                this.isChangeDomainAvailable = value;
                this.RaisePropertyChanged(() => this.IsChangeDomainAvailable);
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public MvxAsyncCommand SignInCommand => this.signInCommand = this.signInCommand ?? new MvxAsyncCommand(this.SignIn);

        /// <summary>
        /// Created lazily in the same way as SignInCommand.
        /// </summary>
        public MvxAsyncCommand ChangeDomainCommand => this.changeDomainCommand = this.changeDomainCommand ?? new MvxAsyncCommand(this.ChangeDomain);

        protected override string ScreenName => AnalyticsConstants.ScreenNameLanding;

        public override void Prepare(LandingScreenModelParameter parameter)
        {
            base.Prepare(parameter);

            this.parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            this.LogoImagePath = "logo.png";
            // A static-domain configuration hides the change-domain button. Otherwise the user can
            // switch stores from this page.
            this.IsChangeDomainAvailable = !this.appConfigurationService.ShouldUseStaticDomain;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Fires on every appearance, so coming back to this page from sign-in or domain
            // selection records another screen view.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Runs on each language change. The three keyword labels are set before the awaited
            // site-message request, so the buttons have text while the description is still
            // loading.
            this.HeaderText = LocalizationConstants.Keyword.Welcome.Localized();
            this.SignInButtonText = LocalizationConstants.Keyword.SignIn.Localized();
            this.ChangeDomainButtonText = LocalizationConstants.Keyword.ChangeDomain.Localized();
            // The store's own "please sign in" text, or the built-in one.
            this.DescriptionText = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAccountUnauthenticatedDescription, SiteMessageConstants.DefalutMobileAppAccountUnauthenticatedDescription);
        }

        /// <summary>
        /// The store requires sign-in, so the bill-to/ship-to choice after it is mandatory, the
        /// same as when the main screen sends the user to sign in.
        /// </summary>
        private async Task SignIn()
        {
            // Connectivity is checked when the button is tapped rather than remembered, so a
            // connection that dropped after the page opened is still caught.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // With no parameter, the user lands on the Shop tab after signing in. The restricted
            // bill-to/ship-to mode and the sign-in-required access value are always sent from this
            // page.
            await this.navigationService.Navigate<AuthenticationParameter>(typeof(SignInViewModel), new AuthenticationParameter
            {
                SelectedTabAfterSignIn = this.parameter?.SelectedTabAfterSignIn ?? TabIndex.Shop,
                BillToShipToSelectionModeAfterSignIn = BillToShipToSelectionMode.RestrictedLoginBillToShipToSelection,
                DomainSelectButtonVisible = this.IsChangeDomainAvailable,
                StorefrontAccess = StorefrontAccessConstants.SignInRequiredToBrowse
            });
        }

        private async Task ChangeDomain()
        {
            // Same offline guard as SignIn, so neither destination opens without a network.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Opens domain selection with CanCancel set.
            await this.navigationService.Navigate<DomainSelectParameter>(typeof(DomainSelectViewModel), new DomainSelectParameter { CanCancel = true });
        }
    }
}
