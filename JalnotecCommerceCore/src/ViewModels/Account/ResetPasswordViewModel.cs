/*
 * Lets a user request a password-reset link for either a storefront or an administrator account.
 * Prepare chooses the account type and prefills the user name. ReloadLocalization then chooses the
 * hint and instruction texts, and it reads the store's account settings only for storefront
 * accounts. Setting UserName keeps the submit button's enabled state in step with the field.
 * Submit checks connectivity and input, then calls the reset service that matches the account
 * type, and records the outcome as an analytics event. On failure it shows an error alert and
 * stays; on success it shows the success message and closes the screen.
 */
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    /// <summary>
    /// Forgot-password screen: the user confirms the user name (or e-mail, when the store signs in
    /// by e-mail) and the store sends a reset link. The same message is shown whether or not such
    /// an account exists.
    /// </summary>
    public class ResetPasswordViewModel : ViewModelBase<ResetPasswordViewModelParameter>
    {
        private readonly IAuthenticationService authenticationService;
        private readonly IAdminAuthenticationService adminAuthenticationService;
        /// <summary>
        /// Set in Prepare. It decides which service Submit calls and whether the account settings
        /// are read for the hint text.
        /// </summary>
        private ResetPasswordViewModelParameter.AccountType accountType;
        private string userName;
        private string userNameHint;
        private string instructionsText;
        private string submitButtonText;
        private bool isSubmitButtonEnabled;
        private MvxAsyncCommand submitCommand;

        public ResetPasswordViewModel(
            IAuthenticationService authenticationService,
            IAdminAuthenticationService adminAuthenticationService,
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
            this.authenticationService = authenticationService;
            this.adminAuthenticationService = adminAuthenticationService;
        }

        public string UserName
        {
            get => this.userName;
            set
            {
                this.userName = value;
                this.RaisePropertyChanged(() => this.UserName);
                // Every change recomputes the button state, including the prefill from Prepare.
                // For example, "  " disables the button and " a " enables it.
                this.IsSubmitButtonEnabled = !string.IsNullOrWhiteSpace(value);
            }
        }

        public string UserNameHint
        {
            get => this.userNameHint;
            set
            {
                this.userNameHint = value;
                this.RaisePropertyChanged(() => this.UserNameHint);
            }
        }

        public string InstructionsText
        {
            get => this.instructionsText;
            set
            {
                this.instructionsText = value;
                this.RaisePropertyChanged(() => this.InstructionsText);
            }
        }

        public string SubmitButtonText
        {
            get => this.submitButtonText;
            set
            {
                this.submitButtonText = value;
                this.RaisePropertyChanged(() => this.SubmitButtonText);
            }
        }

        /// <summary>
        /// True while the user name field has something other than spaces.
        /// </summary>
        public bool IsSubmitButtonEnabled
        {
            get => this.isSubmitButtonEnabled;
            set
            {
                this.isSubmitButtonEnabled = value;
                this.RaisePropertyChanged(() => this.IsSubmitButtonEnabled);
            }
        }

        public MvxAsyncCommand SubmitCommand => this.submitCommand = this.submitCommand ?? new MvxAsyncCommand(this.Submit);

        protected override string ScreenName => AnalyticsConstants.ScreenNameResetPassword;

        public override void Prepare(ResetPasswordViewModelParameter parameter)
        {
            base.Prepare(parameter);

            // A missing parameter counts as a storefront reset with an empty field, so the submit
            // button starts disabled.
            this.accountType = parameter?.Type ?? ResetPasswordViewModelParameter.AccountType.Standard;
            // Assigned through the property rather than the field, so the prefilled name also
            // updates IsSubmitButtonEnabled.
            this.UserName = parameter?.UserName;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.ForgotPassword.Localized();
            this.SubmitButtonText = LocalizationConstants.Keyword.Submit.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();

            // Administrators always sign in by user name; storefront users by e-mail when the
            // store's account settings say so.
            var useEmailAsUserName = false;
            if (this.accountType == ResetPasswordViewModelParameter.AccountType.Standard)
            {
                AccountSettings accountSettings = await this.settingsService.GetAccountSettingsAsync();
                // A null settings result counts as sign-in by user name, because the comparison
                // with true fails.
                useEmailAsUserName = accountSettings?.UseEmailAsUserName == true;
            }

            // The hint and the instructions always use the same mode, so the two texts agree with
            // each other.
            this.UserNameHint = useEmailAsUserName ? LocalizationConstants.Keyword.EnterEmail.Localized() : LocalizationConstants.Keyword.EnterUsername.Localized();
            this.InstructionsText = useEmailAsUserName
                ? LocalizationConstants.Keyword.InstructionsEmailStringTemplate.Localized()
                : LocalizationConstants.Keyword.InstructionsUsernameStringTemplate.Localized();
        }

        protected override void Cancel()
        {
            base.Cancel();

            // The result carries IsCancel = true, so the opening screen can tell a cancel apart
            // from a completed reset.
            this.navigationService.Close(this, new DefaultResult { IsCancel = true });
        }

        private async Task Submit()
        {
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Repeats the enabled-button rule, so a blank or all-space name never reaches either
            // service.
            if (string.IsNullOrWhiteSpace(this.UserName))
            {
                return;
            }

            // Both loading states are cleared in the finally block, whether the request returns
            // true, returns false or throws.
            this.IsLoading = true;
            this.platformService.DisplayLoadingIndicator();

            var success = false;
            try
            {
                // The name is trimmed before it is sent, so leading or trailing spaces are not
                // part of the request.
                success = this.accountType == ResetPasswordViewModelParameter.AccountType.Admin
                    ? await this.adminAuthenticationService.ResetPasswordAsync(this.UserName.Trim())
                    : await this.authenticationService.ResetPasswordAsync(this.UserName.Trim());
            }
            catch (Exception exception)
            {
                // A thrown exception is recorded and leaves success false. It then ends in the
                // same error alert as a false result.
                this.trackingService.TrackException(exception);
            }
            finally
            {
                this.platformService.RemoveLoadingIndicator();
                this.IsLoading = false;
            }

            // The event is sent for both outcomes, with the success flag attached as a property.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventResetPassword, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, success));

            if (!success)
            {
                // Returns without closing, so the user can correct the name and submit again.
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // The screen closes once the user has read the message.
            await this.platformService.DisplayAlertAsync(string.Empty, LocalizationConstants.Keyword.ForgotPasswordSuccessfulMessage.Localized(), LocalizationConstants.Keyword.OK.Localized());
            // A plain DefaultResult, with IsCancel left unset, tells the opening screen that the
            // reset went through.
            await this.navigationService.Close(this, new DefaultResult());
        }
    }
}
