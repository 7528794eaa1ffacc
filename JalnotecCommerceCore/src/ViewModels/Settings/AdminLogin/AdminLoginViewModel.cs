/*
 * Signs in a content administrator, reusing the storefront sign-in screen through
 * SignInViewModelBase and overriding the sign-in, the password reset and the cancel. AttemptSignIn
 * checks the connection and then calls the admin authentication service. It tracks the outcome,
 * and on failure it shows an alert. On success it sets reload flags in the shared navigation state
 * and closes with a DefaultResult. Cancel closes with IsCancel set, so the caller can tell the two
 * endings apart.
 */
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using MvvmCross.Navigation;
using AnalyticsEvent = Jalnotec.Commerce.API.Services.Interfaces.AnalyticsEvent;

namespace Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin
{
    /// <summary>
    /// Sign-in of a content administrator, on the same screen as the storefront sign-in. Once
    /// signed in, the content screens show the admin toolbar to switch between live and preview
    /// content.
    /// </summary>
    public class AdminLoginViewModel : SignInViewModelBase
    {
        /// <summary>
        /// Kept apart from the base class's authentication service; used only for the admin
        /// LogInAsync.
        /// </summary>
        private readonly IAdminAuthenticationService adminAuthenticationService;
        /// <summary>
        /// Shared state where flags are set to make other screens reload.
        /// </summary>
        private readonly INavigationState navigationState;
        private string descriptionText;

        public AdminLoginViewModel(
            IAdminAuthenticationService adminAuthenticationService,
            INavigationState navigationState,
            ISessionService sessionService,
            IAddressService addressService,
            IBiometricAuthenticationService biometricAuthenticationService,
            IAuthenticationService authenticationService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ICartService cartService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
            : base(sessionService, addressService, biometricAuthenticationService, authenticationService, websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, cartService, localStorageService, settingsService)
        {
            this.adminAuthenticationService = adminAuthenticationService;
            this.navigationState = navigationState;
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

        /// <summary>
        /// The same name tags both the view-screen event and the sign-in event.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameAdminLogin;

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Set after base.ReloadLocalization, so this title replaces whatever the base class
            // set.
            this.Title = LocalizationConstants.Keyword.AdminLogin.Localized();
            this.DescriptionText = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAdminLoginDescription, SiteMessageConstants.DefaultMobileAppAdminLoginDescription);
        }

        protected override void Cancel()
        {
            // The base cancel runs first. The close then carries IsCancel true, whereas a
            // successful sign-in closes with a plain DefaultResult.
            base.Cancel();

            this.navigationService.Close(this, new DefaultResult { IsCancel = true });
        }

        protected override async Task AttemptSignIn()
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;
            this.platformService.DisplayLoadingIndicator();

            // Starts false, so a thrown exception ends in the failure alert with the generic
            // message.
            var success = false;
            string errorMessage = null;
            try
            {
                var (loggedIn, errorResponse) = await this.adminAuthenticationService.LogInAsync(this.UserName, this.Password);
                success = loggedIn;
                // Null when there is no error response or no message can be extracted; the alert
                // below then falls back to the generic text.
                errorMessage = errorResponse?.ExtractErrorMessage()?.Localized();
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
            }
            finally
            {
                // Removed in finally, so the indicator goes away even when LogInAsync throws.
                this.platformService.RemoveLoadingIndicator();
            }

            // Tracked for both outcomes, tagged with login type "Admin" and with whether it
            // succeeded.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSignIn, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyLoginType, "Admin")
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, success));

            // Reached after an exception too, because the catch does not rethrow.
            this.IsLoading = false;

            if (!success)
            {
                // With no server message, for example when the call threw, the alert shows the
                // incorrect username or password text.
                this.platformService.DisplayNoResultAlert(string.Empty, errorMessage ?? LocalizationConstants.Keyword.IncorrectUsernameOrPassword.Localized(), LocalizationConstants.Keyword.Dismiss.Localized());
                return;
            }

            // The content pages reload when next shown, so they pick up the admin toolbar.
            this.navigationState.Set(CoreConstants.ShopShouldReloadKey, true);
            this.navigationState.Set(CoreConstants.SearchShouldReloadKey, true);
            this.navigationState.Set(CoreConstants.AccountShouldReloadKey, true);

            // The password is cleared before closing, so it does not stay on this view model.
            this.Password = null;
            // A DefaultResult without IsCancel tells the caller the sign-in succeeded.
            await this.navigationService.Close(this, new DefaultResult());
        }

        protected override async Task RequestPasswordReset()
        {
            // Offline, the popup appears and the reset screen is not opened.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Opens the reset screen as an admin account, prefilled with the user name typed so
            // far.
            await this.navigationService.Navigate(typeof(ResetPasswordViewModel), new ResetPasswordViewModelParameter
            {
                Type = ResetPasswordViewModelParameter.AccountType.Admin,
                UserName = this.UserName
            });
        }
    }
}
