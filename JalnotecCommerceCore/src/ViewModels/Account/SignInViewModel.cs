/*
 * Drives the sign-in screen. It sets up the title, the logo and a biometric button label, then
 * signs the user in by password (AttemptSignIn) or with stored biometric credentials
 * (BiometricSignIn). On success both paths fetch the session into the inherited fullSession,
 * record an analytics sign-in event and load the account. They then set the shop, search and
 * account reload flags in the navigation state and call ShowBillToShipToViewModel. After a
 * password sign-in, the biometric opt-in screen is shown instead when the device supports
 * biometrics and the user has not yet seen that screen. Domain selection and password reset first
 * check that the device is online.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using AnalyticsEvent = Jalnotec.Commerce.API.Services.Interfaces.AnalyticsEvent;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public class SignInViewModel : SignInViewModelBase
    {
        /// <summary>
        /// Used only to load the signed-in user's account after a successful sign-in on either
        /// path.
        /// </summary>
        private readonly IAccountService accountService;
        /// <summary>
        /// Receives the reload flags set by CMSPagesShouldReload.
        /// </summary>
        private readonly INavigationState navigationState;
        private string logoImagePath;
        private string errorMessage;
        private string biometricAuthenticationButtonTitle;
        private MvxCommand biometricAuthenticationCommand;
        private MvxAsyncCommand selectDomainCommand;
        private SignInBiometricViewModel signInBiometricViewModel;

        /// <summary>
        /// Passes the shared services to the base class and keeps the account service and
        /// navigation state in fields for this class.
        /// </summary>
        public SignInViewModel(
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
            ISettingsService settingsService,
            IAccountService accountService,
            INavigationState navigationState) : base(sessionService, addressService, biometricAuthenticationService, authenticationService, websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, cartService, localStorageService, settingsService)
        {
            this.accountService = accountService;
            this.navigationState = navigationState;
        }

        public string LogoImagePath
        {
            get => logoImagePath;
            set
            {
                logoImagePath = value;
                RaisePropertyChanged(() => LogoImagePath);
            }
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public string BiometricAuthenticationButtonTitle
        {
            get => biometricAuthenticationButtonTitle;
            set
            {
                biometricAuthenticationButtonTitle = value;
                RaisePropertyChanged(() => BiometricAuthenticationButtonTitle);
            }
        }

        public MvxCommand BiometricAuthenticationCommand
        {
            get
            {
                // Created on first read and reused after that. Running it starts BiometricSignIn,
                // the same flow ViewAppearing can start on its own.
                biometricAuthenticationCommand = biometricAuthenticationCommand ?? new MvxCommand(BiometricSignIn);
                return biometricAuthenticationCommand;
            }
        }

        public MvxAsyncCommand SelectDomainCommand
        {
            get
            {
                // Created once on first read. It runs SelectDomain, which stops early when the
                // device is offline.
                selectDomainCommand = selectDomainCommand ?? new MvxAsyncCommand(SelectDomain);
                return selectDomainCommand;
            }
        }

        public SignInBiometricViewModel SignInBiometricViewModel
        {
            get => signInBiometricViewModel;
            set
            {
                signInBiometricViewModel = value;
                RaisePropertyChanged(() => SignInBiometricViewModel);
            }
        }

        public override async Task Initialize()
        {
            // Base initialization is awaited before availableAuthenticationOption is read below.
            await base.Initialize();
            Title = LocalizationConstants.Keyword.SignIn.Localized();
            LogoImagePath = "logo.png";

            // The button title is set only when the device offers a biometric option and
            // credentials are stored for the current domain. Otherwise the title stays unset.
            if (availableAuthenticationOption != Services.Interfaces.DeviceAuthenticationOption.None &&
                biometricAuthenticationService.HasStoredCredentialsForCurrentDomain())
            {
                string authenticationOption;
                // Android is always labelled Fingerprint. Other platforms use Touch ID when the
                // option is TouchID, and Face ID for any other option.
                if (deviceService.IsAndroid)
                {
                    authenticationOption = LocalizationConstants.Keyword.Fingerprint.Localized();
                }
                else
                {
                    authenticationOption = availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.TouchID
                        ? LocalizationConstants.Keyword.TouchID.Localized()
                        : LocalizationConstants.Keyword.FaceID.Localized();
                }

                // The chosen label is passed as the first format argument of the localized "use
                // biometric login" template.
                BiometricAuthenticationButtonTitle = string.Format(LocalizationConstants.Keyword.UseBiometricLogin.Localized(), authenticationOption);
            }
        }

        protected override void Cancel()
        {
            base.Cancel();

            // Closes with IsCancel set to true, so a caller awaiting this view model's result can
            // tell a cancel from a sign-in.
            navigationService.Close(this, new DefaultResult() { IsCancel = true });
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Runs on every appearance under the same condition as the button title in Initialize,
            // so returning to the screen prompts for biometrics again.
            if (availableAuthenticationOption != Services.Interfaces.DeviceAuthenticationOption.None && biometricAuthenticationService.HasStoredCredentialsForCurrentDomain())
            {
                BiometricSignIn();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // Records a screen-view event once the view has appeared.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        private async Task SelectDomain()
        {
            // Online status is refreshed before IsOffline is checked. When offline, a popup is
            // shown and no navigation happens.
            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }
            await navigationService.Navigate(typeof(DomainSelectViewModel));
        }

        protected override async Task AttemptSignIn()
        {
            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }
            // Clears any earlier error. The loading indicator covers the login call and the
            // optional session patch.
            ErrorMessage = string.Empty;
            IsLoading = true;
            platformService.DisplayLoadingIndicator();

            var (success, errorResponse) = await authenticationService.LogInAsync(UserName, Password);
            // When configuration hides shipping fulfillment, the session is switched to pickup.
            // Because of &=, the sign-in counts as successful only if both the login and the patch
            // succeeded.
            if (await appConfigurationService.CustomHideShippingFulfillmentMethod() == true)
            {
                success &= await PatchSessionPickupFulfillmentMethod();
            }
            // The indicator is removed before either outcome is handled.
            platformService.RemoveLoadingIndicator();

            // One event is built here, then marked successful or not in each branch before it is
            // tracked.
            var signInEvent = new AnalyticsEvent(AnalyticsConstants.EventSignIn, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyLoginType, "Password");

            if (success)
            {
                // Retrieve the current session with the new credentials
                fullSession = await sessionService.GetCurrentSession();
                // A null session is reported as a failed sign-in with a server-communication
                // alert. The method returns before the account is loaded or any navigation
                // happens.
                if (fullSession == null)
                {
                    signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, false);
                    trackingService.TrackEvent(signInEvent);

                    platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.ErrorCommunicatingWithTheServer.Localized(), LocalizationConstants.Keyword.OK.Localized());
                    IsLoading = false;
                    return;
                }

                signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, true);
                trackingService.TrackEvent(signInEvent);

                // Get full account info for this user
                await accountService.GetCurrentAccountAsync();

                CMSPagesShouldReload();

                // When the opt-in screen applies, the password is copied onto the shared parameter
                // before navigating there. Otherwise the bill-to/ship-to step follows directly.
                if (ShowBiometricOptionView())
                {
                    parameter.Password = Password;
                    await navigationService.Navigate(typeof(SignInBiometricViewModel), parameter);
                }
                else
                {
                    await ShowBillToShipToViewModel();
                }
            }
            else
            {
                signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, false);
                trackingService.TrackEvent(signInEvent);

                // Uses the server's error text, localized, when it exists. Otherwise it falls back
                // to the generic incorrect username or password message.
                var errorMessage = errorResponse?.ExtractErrorMessage()?.Localized() ?? LocalizationConstants.Keyword.IncorrectUsernameOrPassword.Localized();
                platformService.DisplayNoResultAlert(string.Empty, errorMessage, LocalizationConstants.Keyword.Dismiss.Localized());
            }
            // Reached after both the success and failure branches. The offline return exits before
            // IsLoading is set.
            IsLoading = false;
        }

        /// <summary>
        /// Starts the device biometric prompt. Its result is handled inside InvokeOnMainThread, so
        /// property changes, alerts and navigation run on the main thread.
        /// </summary>
        private void BiometricSignIn()
        {
            deviceService.BiometricAuthentication(success =>
                {
                    InvokeOnMainThread(async () =>
                    {
                        var signInEvent = new AnalyticsEvent(AnalyticsConstants.EventSignIn, ScreenName)
                            .WithProperty(AnalyticsConstants.EventPropertyBiometricType, BiometricTypeName);

                        if (success)
                        {
                            IsLoading = true;

                            // A failed stored-credential login is shown through ErrorMessage
                            // rather than an alert, unlike the password path.
                            if (!await biometricAuthenticationService.LogInWithStoredCredentials())
                            {
                                signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, false);
                                trackingService.TrackEvent(signInEvent);
                                ErrorMessage = LocalizationConstants.Keyword.IncorrectLoginOrPassword.Localized();
                                IsLoading = false;
                                return;
                            }

                            // Same session fetch as the password path. A null session is also
                            // reported through ErrorMessage.
                            fullSession = await sessionService.GetCurrentSession();
                            if (fullSession == null)
                            {
                                signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, false);
                                trackingService.TrackEvent(signInEvent);
                                ErrorMessage = LocalizationConstants.Keyword.UnableToGetCurrentSession.Localized();
                                IsLoading = false;
                                return;
                            }

                            signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, true);
                            trackingService.TrackEvent(signInEvent);
                            // As the password path does, without the opt-in screen: biometric
                            // sign-in is already on.
                            await accountService.GetCurrentAccountAsync();
                            CMSPagesShouldReload();
                            await ShowBillToShipToViewModel();
                            IsLoading = false;
                        }
                        else
                        {
                            signInEvent.WithProperty(AnalyticsConstants.EventPropertySuccessful, false);
                            trackingService.TrackEvent(signInEvent);

                            // A failed prompt shows an alert. IsLoading is left alone because this
                            // branch never set it.
                            platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.AuthenticationFailed.Localized(), "OK");
                        }
                    });
                }
            );
        }

        /// <summary>
        /// True only when the device has a biometric option and the user has not seen the opt-in
        /// view. For example, an option of None gives false whatever the seen flag is.
        /// </summary>
        private bool ShowBiometricOptionView()
        {
            if (availableAuthenticationOption == Services.Interfaces.DeviceAuthenticationOption.None || biometricAuthenticationService.HasCurrentUserSeenEnableBiometricOptionView())
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Sets the fulfillment method on the cloned session to the Description of Pickup and
        /// patches it. A null patch result returns false and leaves the cache alone. Otherwise the
        /// session service cache is cleared and the method returns true.
        /// </summary>
        private async Task<bool> PatchSessionPickupFulfillmentMethod()
        {
            var fulfillmentMethod = FulfillmentMethodType.Pickup;
            var sessionClone = sessionService.CurrentSession.Clone() as Session;
            sessionClone.FulfillmentMethod = fulfillmentMethod.Description();
            var patchResult = await sessionService.PatchSession(sessionClone);
            if (patchResult == null)
            {
                return false;
            }
            sessionService.ClearCache();
            return true;
        }

        /// <summary>
        /// After the online check, opens password reset for a Standard account, passing the current
        /// UserName as it stands (it may be empty).
        /// </summary>
        protected override async Task RequestPasswordReset()
        {
            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }
            var parameter = new ResetPasswordViewModelParameter
            {
                Type = ResetPasswordViewModelParameter.AccountType.Standard,
                UserName = UserName
            };

            await navigationService.Navigate(typeof(ResetPasswordViewModel), parameter);
        }

        /// <summary>
        /// Sets the shop, search and account reload flags to true. It is called after the account
        /// loads on both sign-in paths.
        /// </summary>
        private void CMSPagesShouldReload()
        {
            navigationState.Set(CoreConstants.ShopShouldReloadKey, true);
            navigationState.Set(CoreConstants.SearchShouldReloadKey, true);
            navigationState.Set(CoreConstants.AccountShouldReloadKey, true);
        }
    }
}
