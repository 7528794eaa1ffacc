/*
 * Drives the screen that offers to turn on biometric sign-in right after a password sign-in, and
 * then reports the result. Initialize builds the platform-specific texts, icon and two commands
 * from the device's authentication option. EnableAction runs in two stages: while IsEnabled is
 * false it asks the device to authenticate and stores the password with the biometric service, and
 * once that succeeds the same button turns into Continue and navigates on. Each outcome is sent to
 * tracking as a biometric setup event, and Cancel offers to log the user out and return to the
 * main view.
 */
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using AnalyticsEvent = Jalnotec.Commerce.API.Services.Interfaces.AnalyticsEvent;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
	public class SignInBiometricViewModel : AuthenticationViewModelBase
	{
		private string subtitle;
		private bool isNoThanksButtonAvailable;
		/// <summary>
		/// Doubles as the stage flag for EnableAction: false means biometric setup has not
		/// succeeded yet, and true means the next press only navigates onward.
		/// </summary>
		private bool isEnabled;
		private string enableButtonTitle;
		private IMvxAsyncCommand noThanksAction;
		private IMvxAsyncCommand enableAction;
		private string iconName;

		public string Subtitle
		{
			get => this.subtitle;
			set
			{
				this.subtitle = value;
				this.RaisePropertyChanged(() => this.Subtitle);
			}
		}

		public bool IsNoThanksButtonAvailable
		{
			get => this.isNoThanksButtonAvailable;
			set
			{
				this.isNoThanksButtonAvailable = value;
				this.RaisePropertyChanged(() => this.IsNoThanksButtonAvailable);
			}
		}

		public bool IsEnabled
		{
			get => this.isEnabled;
			set
			{
				this.isEnabled = value;
				this.RaisePropertyChanged(() => this.IsEnabled);
			}
		}

		public string EnableButtonTitle
		{
			get => this.enableButtonTitle;
			set
			{
				this.enableButtonTitle = value;
				this.RaisePropertyChanged(() => this.EnableButtonTitle);
			}
		}

		public IMvxAsyncCommand NoThanksAction
		{
			get => this.noThanksAction;
			set
			{
				this.noThanksAction = value;
				this.RaisePropertyChanged(() => this.NoThanksAction);
			}
		}

		public IMvxAsyncCommand EnableAction
		{
			get => this.enableAction;
			set
			{
				this.enableAction = value;
				this.RaisePropertyChanged(() => this.EnableAction);
			}
		}

		public string IconName
		{
			get => this.iconName;
			set
			{
				this.iconName = value;
				this.RaisePropertyChanged(() => this.IconName);
			}
		}

		public SignInBiometricViewModel(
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

		/// <summary>
		/// The password from the parameter is kept because EnableSignInBiometricOption hands it to
		/// EnableBiometricAuthentication once the device check passes.
		/// </summary>
		public override void Prepare(AuthenticationParameter parameter)
		{
			base.Prepare(parameter);

			this.Password = this.parameter.Password;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			// Records that the setup offer was shown, tagged with the biometric type, each time
			// the view appears.
			AnalyticsEvent viewSignInBiometricOptionAnalyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewBiometricSetup, this.ScreenName)
				.WithProperty(AnalyticsConstants.EventPropertyLoginType, this.BiometricTypeName);

			this.trackingService.TrackEvent(viewSignInBiometricOptionAnalyticsEvent);
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			this.fullSession = await this.sessionService.GetCurrentSession();

			// Everything on this screen keys off this option, so it is read once here and reused
			// later by the enable callback.
			this.availableAuthenticationOption = this.deviceService.AuthenticationOption;
			string title;
			string typeOptionName;
			string buttonName;

			// On Android the wording is always Fingerprint, whatever the option reports.
			if (this.deviceService.IsAndroid)
			{
				title = "Setup Fingerprint ID for\nfast & secure sign in";
				typeOptionName = "your fingerprint";
				buttonName = "Fingerprint";
			}
			else
			{
				// For example, on iOS with TouchID this gives "Setup Touch ID for fast &\nsecure
				// sign in" and later a "Yes, Use Touch ID" button; any other option gives the Face
				// wording.
				title = "Setup " + (this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "Touch" : "Face") + " ID for fast &\nsecure sign in";
				typeOptionName = this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "your fingerprint" : "Face ID";
				buttonName = this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "Touch" : "Face";
			}

			this.Title = title;
			this.Subtitle = "Use " + typeOptionName + " to sign in\ninstead of typing in your login credentials";

			// The icon follows the option, not the platform, so on Android it still depends on
			// whether the option is TouchID.
			this.IconName = this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "icon-fingerprintID.png" : "icon-faceID.png";

			this.IsNoThanksButtonAvailable = true;
			// Starting as false puts EnableAction in its first stage.
			this.IsEnabled = false;
			this.EnableButtonTitle = "Yes, Use " + buttonName + " ID";
			this.NoThanksAction = new MvxAsyncCommand(this.SignInBiometricOptionNoThanks);
			this.EnableAction = new MvxAsyncCommand(this.EnableSignInBiometricOption);

			// Recorded as soon as the screen is set up, whether or not the user goes on to enable
			// biometrics.
			this.biometricAuthenticationService.MarkCurrentUserAsSeenEnableBiometricOptionView();
		}

		protected override void Cancel()
		{
			base.Cancel();

			// The base cancel logic runs first, then the confirmation alert is shown.
			this.DisplayCancelSignInConfirmationAlert();
		}

		private async Task SignInBiometricOptionNoThanks()
		{
			// Declining is tracked as "canceled" before moving on to the bill-to/ship-to step.
			this.TrackBiometricSetupEvent("canceled");
			await this.ShowBillToShipToViewModel();
		}

		private async Task EnableSignInBiometricOption()
		{
			// Second stage: after a successful enable the button reads Continue, so pressing it
			// just navigates.
			if (this.IsEnabled)
			{
				await this.ShowBillToShipToViewModel();
				return;
			}

			// The device prompt reports back through this callback, so the method returns before
			// the outcome is known.
			this.deviceService.BiometricAuthentication((success) =>
			{
				if (success)
				{
					string typeOptionName;
					// Passing the device check is not enough on its own; the credentials must also
					// be stored, and that step can fail separately with its own alert.
					if (this.biometricAuthenticationService.EnableBiometricAuthentication(this.Password))
					{
						this.TrackBiometricSetupEvent("success");

						if (this.deviceService.IsAndroid)
						{
							typeOptionName = "use your fingerprint";
						}
						else
						{
							typeOptionName = this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "use your fingerprint" : "sign in\nwith Face ID";
						}

						// These updates turn the screen into a confirmation view: the No Thanks
						// button is hidden and the main button becomes Continue.
						this.IsEnabled = true;
						this.Title = "Success!";
						this.Subtitle = "Next time you sign in, you can " + typeOptionName;
						this.IsNoThanksButtonAvailable = false;
						this.EnableButtonTitle = "Continue";

						// The password is cleared once it has been handed to the biometric
						// service.
						this.Password = null;
					}
					else
					{
						this.TrackBiometricSetupEvent("denied");

						string name;
						if (this.deviceService.IsAndroid)
						{
							name = "Fingerprint";
						}
						else
						{
							name = this.availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID ? "Touch" : "Face";
						}

						this.platformService.DisplayNoResultAlert(string.Empty, "Enable " + name + " ID failed.", "OK");
					}
				}
				else
				{
					// A failed or cancelled device prompt is tracked as "denied", the same result
					// used when storing fails.
					this.TrackBiometricSetupEvent("denied");
					this.platformService.DisplayNoResultAlert(string.Empty, "Authentication failed.", "OK");
				}
			});
		}

		private void TrackBiometricSetupEvent(string result)
		{
			// Each setup result is sent with the biometric type name, so the outcomes can be split
			// by login type.
			AnalyticsEvent trackEvent = new AnalyticsEvent(AnalyticsConstants.EventBiometricSetup, this.ScreenName)
				.WithProperty(AnalyticsConstants.EventPropertyResult, result)
				.WithProperty(AnalyticsConstants.EventPropertyLoginType, this.BiometricTypeName);

			this.trackingService.TrackEvent(trackEvent);
		}

		private async Task DisplayCancelSignInConfirmationAlert()
		{
			// The chosen button comes back as a value that is cast to an int; only 0 leads to
			// logout.
			int cancelOrDefaultOption = (int)await this.platformService.DisplayAlertAsync("Cancel Sign In", "Your changes will be lost.", "OK", "Cancel");

			if (cancelOrDefaultOption == 0)
			{
				// Stored biometric credentials are dropped first, then the session is logged out.
				this.biometricAuthenticationService.LogoutWithStoredCredentials();
				await this.authenticationService.LogoutAsync(false);

				MainViewModelParameter tabParament = null;
				// A tab parameter is built only when a parameter was supplied on Prepare;
				// otherwise the main view gets null and picks its own tab.
				if (this.parameter != null)
				{
					tabParament = new MainViewModelParameter
					{
						SelectedTab = TabIndex.Account,
					};
				}

				await this.navigationService.Navigate<MainViewModel, MainViewModelParameter>(tabParament);
			}
		}
	}
}
