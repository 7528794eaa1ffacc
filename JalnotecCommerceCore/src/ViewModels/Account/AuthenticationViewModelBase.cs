using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
	/// <summary>
	/// Shared state of the sign-in screens: the navigation parameter, the typed password, the
	/// session fetched after sign-in and the device's biometric option. Every sign-in path ends in
	/// ShowBillToShipToViewModel, which carries the parameter's after-sign-in choices on to the
	/// bill-to/ship-to step.
	/// </summary>
	public class AuthenticationViewModelBase : ViewModelBase<AuthenticationParameter>
	{
		protected readonly ISessionService sessionService;
		protected readonly IAddressService addressService;
		protected readonly IBiometricAuthenticationService biometricAuthenticationService;
		protected readonly IAuthenticationService authenticationService;
		protected readonly ICartService cartService;

		/// <summary>
		/// Null when the screen was opened without a parameter.
		/// </summary>
		protected AuthenticationParameter parameter;

		/// <summary>
		/// The session read again after a successful sign-in.
		/// </summary>
		protected Session fullSession;

		/// <summary>
		/// Read from the device in Initialize; None when the device offers no biometric method.
		/// </summary>
		protected DeviceAuthenticationOption availableAuthenticationOption;

		private string password;
		private bool domainSelectButtonVisible;

		public AuthenticationViewModelBase(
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
			: base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
		{
			this.sessionService = sessionService;
			this.addressService = addressService;
			this.biometricAuthenticationService = biometricAuthenticationService;
			this.authenticationService = authenticationService;
			this.cartService = cartService;
		}

		public virtual string Password
		{
			get => this.password;
			set
			{
				this.password = value;
				this.RaisePropertyChanged(() => this.Password);
			}
		}

		/// <summary>
		/// Whether the screen offers to connect another store, as the caller asked.
		/// </summary>
		public bool DomainSelectButtonVisible
		{
			get => this.domainSelectButtonVisible;
			set
			{
				this.domainSelectButtonVisible = value;
				this.RaisePropertyChanged(() => this.DomainSelectButtonVisible);
			}
		}

		/// <summary>
		/// The biometric method's name as sent with analytics events: Android always reports
		/// fingerprint, elsewhere TouchID or Face ID; empty when the device has none.
		/// </summary>
		protected string BiometricTypeName
		{
			get
			{
				if (this.availableAuthenticationOption == DeviceAuthenticationOption.None)
				{
					return string.Empty;
				}

				if (this.deviceService.IsAndroid)
				{
					return LocalizationConstants.Keyword.Fingerprint;
				}

				return this.availableAuthenticationOption == DeviceAuthenticationOption.TouchID ? LocalizationConstants.Keyword.TouchID : LocalizationConstants.Keyword.FaceID;
			}
		}

		protected override string ScreenName => AnalyticsConstants.ScreenNameSignIn;

		public override void Prepare(AuthenticationParameter parameter)
		{
			base.Prepare(parameter);

			this.parameter = parameter;
			this.DomainSelectButtonVisible = parameter?.DomainSelectButtonVisible ?? false;
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			this.availableAuthenticationOption = this.deviceService.AuthenticationOption;
		}

		/// <summary>
		/// Goes on to the bill-to/ship-to step with what the caller asked for after sign-in: the
		/// tab to show, how strictly a customer must be chosen, and whether the main screen is
		/// left as it is. Without a parameter the user returns to the Account tab and may skip the
		/// choice.
		/// </summary>
		protected async Task ShowBillToShipToViewModel()
		{
			var billToShipToParameter = new BillToShipToViewModelParameter
			{
				ActionButtonTitle = LocalizationConstants.Keyword.Continue.Localized(),
				SelectedTabAfterBillToShipToConfirmation = this.parameter?.SelectedTabAfterSignIn ?? Menu.TabIndex.Account,
				SelectionMode = this.parameter != null && this.parameter.BillToShipToSelectionModeAfterSignIn != 0
					? this.parameter.BillToShipToSelectionModeAfterSignIn
					: BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection,
				WillNotReloadMainViewModelAfterSignIn = this.parameter?.WillNotReloadMainViewModelAfterSignIn ?? false
			};

			await this.navigationService.Navigate<BillToShipToViewModelParameter>(typeof(BillToShipToViewModel), billToShipToParameter);
		}
	}
}
