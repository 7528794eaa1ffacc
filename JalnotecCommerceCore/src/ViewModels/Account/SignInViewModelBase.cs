/*
 * Provides the shared state for sign-in screens: credential fields, button and prompt texts, and
 * legal-link texts and commands. Setting UserName or Password recomputes whether the sign-in
 * button is enabled. Initialize loads the remote settings, decides whether the privacy and terms
 * links can be shown, fetches the agreement message and then fills every text through
 * ReloadLocalization. AttemptSignIn and RequestPasswordReset finish at once by default, so derived
 * screens override them to do the real work.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using AnalyticsEvent = Jalnotec.Commerce.API.Services.Interfaces.AnalyticsEvent;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
	public class SignInViewModelBase : AuthenticationViewModelBase
	{
		private string userName;
		private bool isInfoMessageAvailable;
		private string userNamePromptText;
		private string passwordPromptText;
		private string signInButtonText;
		private bool signInButtonEnabled;
		/// <summary>
		/// Commands are created on first access and cached, so bindings always get the same
		/// instance.
		/// </summary>
		private MvxAsyncCommand signInCommand;

		private string forgotPasswordButtonText;
		private MvxAsyncCommand resetPasswordCommand;

		private string privacyPolicyText;
		private string termsOfUseText;
		private string privacyPolicyUrl;
		private string termsOfUseUrl;
		private string agreementInfoText;
		private string informationText;
		private MvxCommand privacyPolicyCommand;
		private MvxCommand termsOfUseCommand;

		#region View Model Properties
		public string UserName
		{
			get => this.userName;
			set
			{
				this.userName = value;
				this.RaisePropertyChanged(() => this.UserName);
				// Every change to the user name re-evaluates the sign-in button.
				this.SetButtonState();
			}
		}

		/// <summary>
		/// Wraps the base password so that typing a password also refreshes the button state.
		/// </summary>
		public override string Password
		{
			get => base.Password;

			set
			{
				base.Password = value;
				this.SetButtonState();
			}
		}

		public bool IsInfoMessageAvailable {
			get => this.isInfoMessageAvailable;
			set
			{
				this.isInfoMessageAvailable = value;
				this.RaisePropertyChanged(() => this.IsInfoMessageAvailable);
			}
		}

		public string UserNamePromptText
		{
			get => this.userNamePromptText;
			set
			{
				this.userNamePromptText = value;
				this.RaisePropertyChanged(() => this.UserNamePromptText);
			}
		}

		public string PasswordPromptText
		{
			get => this.passwordPromptText;
			set
			{
				this.passwordPromptText = value;
				this.RaisePropertyChanged(() => this.PasswordPromptText);
			}
		}

		public string SignInButtonText {
			get => this.signInButtonText;
			set
			{
				this.signInButtonText = value;
				this.RaisePropertyChanged(() => this.SignInButtonText);
			}
		}

		public bool SignInButtonEnabled {
			get => this.signInButtonEnabled;
			set
			{
				this.signInButtonEnabled = value;
				this.RaisePropertyChanged(() => this.SignInButtonEnabled);
			}
		}

		public MvxAsyncCommand SignInCommand => this.signInCommand = this.signInCommand ?? new MvxAsyncCommand(this.AttemptSignIn);

		public string ForgotPasswordButtonText {
			get => this.forgotPasswordButtonText;
			set
			{
				this.forgotPasswordButtonText = value;
				this.RaisePropertyChanged(() => this.ForgotPasswordButtonText);
			}
		}

		public MvxAsyncCommand ResetPasswordCommand => this.resetPasswordCommand = this.resetPasswordCommand ?? new MvxAsyncCommand(this.RequestPasswordReset);

		public string PrivacyPolicyText
		{
			get => this.privacyPolicyText;
			set
			{
				this.privacyPolicyText = value;
				this.RaisePropertyChanged(() => this.PrivacyPolicyText);
			}
		}

		public string TermsOfUseText
		{
			get => this.termsOfUseText;
			set
			{
				this.termsOfUseText = value;
				this.RaisePropertyChanged(() => this.TermsOfUseText);
			}
		}

		public string PrivacyPolicyUrl
		{
			get => this.privacyPolicyUrl;
			set
			{
				this.privacyPolicyUrl = value;
				this.RaisePropertyChanged(() => this.PrivacyPolicyUrl);
			}
		}

		public string TermsOfUseUrl
		{
			get => this.termsOfUseUrl;
			set
			{
				this.termsOfUseUrl = value;
				this.RaisePropertyChanged(() => this.TermsOfUseUrl);
			}
		}

		public string InformationText
		{
			get => this.informationText;
			set
			{
				this.informationText = value;
				this.RaisePropertyChanged(() => this.InformationText);
			}
		}

		public MvxCommand PrivacyPolicyCommand => this.privacyPolicyCommand = this.privacyPolicyCommand ?? new MvxCommand(this.OpenPrivacyPolicy);

		public MvxCommand TermsOfUseCommand => this.termsOfUseCommand = this.termsOfUseCommand ?? new MvxCommand(this.OpenTermsOfUse);

		#endregion

		public SignInViewModelBase(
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
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			await this.appConfigurationService.LoadRemoteSettings();
			this.SetButtonState();
			// The legal links are offered only when both URLs are non-empty; if either one is
			// missing, the whole information block is skipped.
			this.IsInfoMessageAvailable = !string.IsNullOrEmpty(this.appConfigurationService.PrivacyPolicyUrl) && !string.IsNullOrEmpty(this.appConfigurationService.TermsOfUseUrl);

			if (this.isInfoMessageAvailable)
			{
				PrivacyPolicyUrl = this.appConfigurationService.PrivacyPolicyUrl;
				TermsOfUseUrl = this.appConfigurationService.TermsOfUseUrl;
				// The site message comes with a built-in default and is used later as a format
				// string.
				this.agreementInfoText = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppSignInAgreement, SiteMessageConstants.DefaultMobileAppSignInAgreement);
			}

			// This runs after the flag and the agreement text are set, because ReloadLocalization
			// reads both to build InformationText.
			this.ReloadLocalization();
		}

		protected virtual Task AttemptSignIn()
		{
			// Finishes at once; derived sign-in screens override this to sign in.
			return Task.FromResult(true);
		}

		protected virtual Task RequestPasswordReset()
		{
			return Task.FromResult(true);
		}

		protected void SetButtonState()
		{
			// Both values must contain more than whitespace; for example, a user name of "  "
			// keeps the button disabled whatever the password is.
			this.SignInButtonEnabled = !string.IsNullOrWhiteSpace(this.userName) && !string.IsNullOrWhiteSpace(this.Password);
		}

		private void OpenPrivacyPolicy()
		{
			// The view is tracked before the page is opened.
			this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewPrivacyPolicy, this.ScreenName));

			// Opens the URL from the app configuration, not the copy held in PrivacyPolicyUrl.
			this.platformService.DisplayUrl(this.appConfigurationService.PrivacyPolicyUrl);
		}

		private void OpenTermsOfUse()
		{
			this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewTermsOfUse, this.ScreenName));

			this.platformService.DisplayUrl(this.appConfigurationService.TermsOfUseUrl);
		}

		#region Localization

		/// <summary>
		/// Assigns every localized label; it is async because the user-name prompt depends on
		/// account settings fetched from the settings service.
		/// </summary>
		protected override async void ReloadLocalization()
		{
			base.ReloadLocalization();

			this.PasswordPromptText = LocalizationConstants.Keyword.Password.Localized();
			this.SignInButtonText = LocalizationConstants.Keyword.SignIn.Localized();
			// CancelButtonText is a base-class property that is given its localized value here.
			this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();

			AccountSettings accountSettings = await this.settingsService.GetAccountSettingsAsync();
			// When the settings are null or UseEmailAsUserName is not true, the prompt falls back
			// to Username.
			this.UserNamePromptText = accountSettings?.UseEmailAsUserName == true ? LocalizationConstants.Keyword.Email.Localized() : LocalizationConstants.Keyword.Username.Localized();

			this.ForgotPasswordButtonText = LocalizationConstants.Keyword.ForgotPassword.Localized();

			// The privacy and terms texts are filled only when Initialize found both URLs.
			if (this.isInfoMessageAvailable)
			{
				this.PrivacyPolicyText = LocalizationConstants.Keyword.PrivacyPolicy.Localized();
				this.TermsOfUseText = LocalizationConstants.Keyword.TermsOfUse.Localized();

				if (!string.IsNullOrEmpty(this.agreementInfoText))
				{
					// The privacy text is passed as format argument {0} and the terms text as {1},
					// so the agreement message can place them wherever it has matching
					// placeholders; an empty agreement message leaves InformationText as it was.
					this.InformationText = string.Format(this.agreementInfoText, this.PrivacyPolicyText, this.TermsOfUseText);
				}
			}
		}
		#endregion
	}
}
