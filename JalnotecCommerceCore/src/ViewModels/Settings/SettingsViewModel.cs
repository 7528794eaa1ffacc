/*
 * Builds the settings list again each time the screen appears and turns row taps into actions.
 * LoadDataSource asks the website, authentication and configuration services what applies and puts
 * the result in DataSource as up to two sections. The biometric switch row is kept in a field, so
 * ToggleBiometricLogin, EnableBiometricLogin and their callbacks can set its state after each
 * attempt. ChangeDomain signs the user and the administrator out and clears the session before it
 * opens the domain picker. AdminLogout rebuilds the rows, so the sign-in row comes back in place
 * of the sign-out row.
 */
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Settings
{
    /// <summary>
    /// App settings: the language, biometric sign-in for the signed-in user, the store the app is
    /// connected to, clearing the cached store data and signing the content administrator in or out.
    /// Rows appear only where they apply, for example the language row only when the store offers
    /// more than one language.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IBiometricAuthenticationService biometricAuthenticationService;
        private readonly IAuthenticationService authenticationService;
        private readonly IAdminAuthenticationService adminAuthenticationService;
        private readonly ISessionService sessionService;
        private readonly ICacheService cacheService;
        /// <summary>
        /// Bound list model; each load replaces it with a new object instead of editing the old
        /// one.
        /// </summary>
        private ListViewGroupViewModel dataSource;
        /// <summary>
        /// The switch row now on screen, so RefreshBiometricSwitch can change it in place; null
        /// when the last load added no switch.
        /// </summary>
        private SettingsSwitchItemViewModel biometricSwitchItem;

        /// <summary>
        /// Only the services this screen uses itself are kept here; the rest are passed to
        /// ViewModelBase.
        /// </summary>
        public SettingsViewModel(
            IBiometricAuthenticationService biometricAuthenticationService,
            IAuthenticationService authenticationService,
            IAdminAuthenticationService adminAuthenticationService,
            ISessionService sessionService,
            ICacheService cacheService,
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
            this.biometricAuthenticationService = biometricAuthenticationService;
            this.authenticationService = authenticationService;
            this.adminAuthenticationService = adminAuthenticationService;
            this.sessionService = sessionService;
            this.cacheService = cacheService;
        }

        public ListViewGroupViewModel DataSource
        {
            get => this.dataSource;
            set
            {
                this.dataSource = value;
                // Raises one change for the whole list, so the view redraws all sections from the
                // new object.
                this.RaisePropertyChanged(() => this.DataSource);
            }
        }

        /// <summary>
        /// Screen name on the screen-view event and on every biometric setup event.
        /// </summary>
        protected override string ScreenName => AnalyticsConstants.ScreenNameSettings;

        /// <summary>
        /// Android always names the method fingerprint; elsewhere Touch ID or Face ID.
        /// </summary>
        private string BiometricMethodName => this.deviceService.IsAndroid
            ? LocalizationConstants.Keyword.Fingerprint.Localized()
            : this.deviceService.AuthenticationOption == DeviceAuthenticationOption.TouchID
                ? LocalizationConstants.Keyword.TouchID.Localized()
                : LocalizationConstants.Keyword.FaceID.Localized();

        /// <summary>
        /// The rows are built again each time the screen appears, so they follow a sign-in or
        /// sign-out made on another screen, such as the administrator's, and a new language.
        /// </summary>
        public override async void ViewAppearing()
        {
            base.ViewAppearing();
            // ViewAppearing is async void, but LoadDataSource catches its own exceptions, so none
            // escape here.
            await this.LoadDataSource();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // One screen-view event each time the screen has appeared.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Runs on a language change, so the title follows the new language.
            this.Title = LocalizationConstants.Keyword.Settings.Localized();
        }

        protected override void Cancel()
        {
            base.Cancel();

            // Closing this view model through navigation dismisses the settings screen.
            this.navigationService.Close(this);
        }

        private async Task LoadDataSource()
        {
            try
            {
                // Set for the whole load; the finally block clears it again even when a service
                // call throws.
                this.IsLoading = true;

                var generalCells = new MvxObservableCollection<object>();

                var languageCollection = await this.websiteService.GetLanguages();
                // Needs at least two languages: a null collection, a null list or a single
                // language adds no row, since there is nothing to choose between.
                if (languageCollection?.Languages != null && languageCollection.Languages.Count > 1)
                {
                    generalCells.Add(new DefaultMenuOptionViewModel
                    {
                        PrimaryText = LocalizationConstants.Keyword.Languages.Localized(),
                        ShouldPresentDiscloseIndicator = true,
                        ActionLink = new MvxAsyncCommand(this.ShowLanguages)
                    });
                }

                // Biometric sign-in belongs to a signed-in user on a device that offers it.
                if (this.deviceService.AuthenticationOption != DeviceAuthenticationOption.None && await this.authenticationService.IsAuthenticatedAsync())
                {
                    // A new switch on every load, set from the stored state for the current user
                    // and not from the last switch.
                    this.biometricSwitchItem = new SettingsSwitchItemViewModel
                    {
                        PrimaryText = string.Format(LocalizationConstants.Keyword.EnableBiometricLogin.Localized(), this.BiometricMethodName),
                        IsEnabled = this.biometricAuthenticationService.IsBiometricAuthenticationEnableForCurrentUser(),
                        ActionLink = new MvxCommand(this.ToggleBiometricLogin)
                    };
                    generalCells.Add(this.biometricSwitchItem);
                }
                else
                {
                    // Cleared so a later refresh does not change a row from an earlier load.
                    this.biometricSwitchItem = null;
                }

                var storeCells = new MvxObservableCollection<object>
                {
                    new DefaultMenuOptionViewModel
                    {
                        // Shows the connected host as text only; this row has no action.
                        PrimaryText = this.clientService.Host
                    }
                };

                // The row to change store is left out when the configuration pins the domain.
                if (!this.appConfigurationService.ShouldUseStaticDomain)
                {
                    storeCells.Add(new DefaultMenuOptionViewModel
                    {
                        PrimaryText = LocalizationConstants.Keyword.ChangeDomain.Localized(),
                        ShouldPresentDiscloseIndicator = true,
                        ActionLink = new MvxAsyncCommand(this.ChangeDomain)
                    });
                }

                storeCells.Add(new DefaultMenuOptionViewModel
                {
                    PrimaryText = LocalizationConstants.Keyword.ClearCache.Localized(),
                    ActionLink = new MvxAsyncCommand(this.ClearCache)
                });

                // Exactly one of sign-in and sign-out is added, chosen by the administrator's
                // current state.
                if (await this.adminAuthenticationService.IsAuthenticatedAsync())
                {
                    // Signs out at once without leaving the screen, so it has no disclosure
                    // indicator.
                    storeCells.Add(new DefaultMenuOptionViewModel
                    {
                        PrimaryText = LocalizationConstants.Keyword.AdminLogout.Localized(),
                        ActionLink = new MvxAsyncCommand(this.AdminLogout)
                    });
                }
                else
                {
                    // Opens another screen, so it shows a disclosure indicator.
                    storeCells.Add(new DefaultMenuOptionViewModel
                    {
                        PrimaryText = LocalizationConstants.Keyword.AdminLogin.Localized(),
                        ShouldPresentDiscloseIndicator = true,
                        ActionLink = new MvxAsyncCommand(this.ShowAdminLoginAdvertising)
                    });
                }

                var sections = new MvxObservableCollection<CellGroupViewModel>();
                // The general section is left out when it is empty. For example, one language and
                // no biometric switch leave only the store section.
                if (generalCells.Count > 0)
                {
                    sections.Add(new CellGroupViewModel { Cells = generalCells });
                }

                // The store section is always added, since its host and clear-cache rows never
                // depend on a condition.
                sections.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.CurrentDomain.Localized(),
                    Cells = storeCells
                });

                this.DataSource = new ListViewGroupViewModel { SectionViewModels = sections };
            }
            catch (Exception exception)
            {
                // On failure the exception is recorded and DataSource keeps the rows of the last
                // good load, or stays null if there was none.
                this.trackingService.TrackException(exception);
            }
            finally
            {
                this.IsLoading = false;
            }
        }

        private async Task ShowLanguages()
        {
            await this.navigationService.Navigate(typeof(LanguagesViewModel));
        }

        /// <summary>
        /// The switch shows the stored state again after every attempt, so a refused or cancelled
        /// change puts it back.
        /// </summary>
        private void ToggleBiometricLogin()
        {
            // The switch is on, so this tap turns it off; no password is needed for that.
            if (this.biometricAuthenticationService.IsBiometricAuthenticationEnableForCurrentUser())
            {
                if (!this.biometricAuthenticationService.DisableBiometricAuthentication())
                {
                    // The failure alert names the biometric method so the message fits the device.
                    this.platformService.DisplayNoResultAlert(string.Empty, string.Format(LocalizationConstants.Keyword.DisableBiometricLoginFailed.Localized(), this.BiometricMethodName), LocalizationConstants.Keyword.OK.Localized());
                }

                // Whether the disable worked or not, the switch is set from the stored state
                // before returning.
                this.RefreshBiometricSwitch();
                return;
            }

            // The password is checked with the store before the device check, and only then
            // stored for biometric sign-in.
            this.platformService.DisplayTextFieldAlert(
                LocalizationConstants.Keyword.EnterPassword.Localized(),
                string.Format(LocalizationConstants.Keyword.EnterPasswordToSetupBiometricLogin.Localized(), this.BiometricMethodName),
                LocalizationConstants.Keyword.OK.Localized(),
                LocalizationConstants.Keyword.Cancel.Localized(),
                this.EnableBiometricLogin,
                LocalizationConstants.Keyword.Password.Localized(),
                string.Empty,
                true);
        }

        /// <summary>
        /// Callback of the password dialog; it checks with the store, then asks the device, and
        /// only then stores the password.
        /// </summary>
        private async Task EnableBiometricLogin(string password)
        {
            // An empty or null entry is treated as giving up: nothing is checked and the switch
            // goes back to the stored state.
            if (string.IsNullOrEmpty(password))
            {
                this.RefreshBiometricSwitch();
                return;
            }

            this.IsLoading = true;
            // The loading indicator shows only while the store checks the password.
            var isPasswordValid = await this.biometricAuthenticationService.Authenticate(password);
            this.IsLoading = false;

            if (!isPasswordValid)
            {
                // A wrong password is tracked as denied, shown to the user and the switch is
                // reset, so the device prompt never appears.
                this.TrackBiometricSetupEvent("denied");
                this.platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.IncorrectLoginOrPassword.Localized(), LocalizationConstants.Keyword.OK.Localized());
                this.RefreshBiometricSwitch();
                return;
            }

            // The device prompt reports back through a callback; the work then moves to the main
            // thread, because it shows alerts and changes the bound switch.
            this.deviceService.BiometricAuthentication(success =>
            {
                this.InvokeOnMainThread(() =>
                {
                    // Short-circuit: the password is stored only after the device check succeeds.
                    // Either failure is tracked as denied and gets the same alert.
                    if (success && this.biometricAuthenticationService.EnableBiometricAuthentication(password))
                    {
                        this.TrackBiometricSetupEvent("success");
                    }
                    else
                    {
                        this.TrackBiometricSetupEvent("denied");
                        this.platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.AuthenticationFailed.Localized(), LocalizationConstants.Keyword.OK.Localized());
                    }

                    // Runs on both branches, so the switch always ends up showing the stored
                    // state.
                    this.RefreshBiometricSwitch();
                });
            });
        }

        private void RefreshBiometricSwitch()
        {
            // Does nothing when the last load built no switch, for example after the user signed
            // out.
            if (this.biometricSwitchItem != null)
            {
                this.biometricSwitchItem.IsEnabled = this.biometricAuthenticationService.IsBiometricAuthenticationEnableForCurrentUser();
            }
        }

        private void TrackBiometricSetupEvent(string result)
        {
            // Each setup attempt is recorded with its result, "success" or "denied", and the
            // biometric method.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventBiometricSetup, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyResult, result)
                .WithProperty(AnalyticsConstants.EventPropertyBiometricType, this.BiometricMethodName));
        }

        /// <summary>
        /// Another store means signing out of this one first, user and administrator alike.
        /// </summary>
        private async Task ChangeDomain()
        {
            var answer = await this.platformService.DisplayAlertAsync(LocalizationConstants.Keyword.ChangeDomain.Localized(), LocalizationConstants.Keyword.ChangingDomainInfo.Localized(), LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            // Any answer other than OK, cancel included, leaves everything as it was.
            if (answer != AlertAction.Ok)
            {
                return;
            }

            // Checked before signing anyone out, so going offline changes nothing.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            // Each sign-out runs only when that kind of session exists.
            if (await this.authenticationService.IsAuthenticatedAsync())
            {
                await this.authenticationService.LogoutAsync(false);
            }

            if (await this.adminAuthenticationService.IsAuthenticatedAsync())
            {
                await this.adminAuthenticationService.LogoutAsync();
            }

            // Drops the old store's session data before another store is picked.
            this.sessionService.ClearCache();

            // CanCancel lets the user leave the picker, though both sign-outs have already
            // happened.
            await this.navigationService.Navigate<DomainSelectParameter>(typeof(DomainSelectViewModel), new DomainSelectParameter { CanCancel = true });
        }

        private async Task ClearCache()
        {
            try
            {
                // On success or failure the user sees a toast, and a failure is also recorded, so
                // the command never throws.
                await this.cacheService.InvalidateCachedResponses();
                this.platformService.DisplayToast(LocalizationConstants.Keyword.CacheCleared.Localized());
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                this.platformService.DisplayToast(LocalizationConstants.Keyword.CacheNotCleared.Localized());
            }
        }

        private async Task ShowAdminLoginAdvertising()
        {
            await this.navigationService.Navigate(typeof(AdminLoginAdvertisingViewModel));
        }

        private async Task AdminLogout()
        {
            // Signing out needs the network; offline, the popup is shown and the rows stay as they
            // are.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            await this.adminAuthenticationService.LogoutAsync();
            // Rebuilds the rows so the sign-in row replaces the sign-out row.
            await this.LoadDataSource();
        }
    }
}
