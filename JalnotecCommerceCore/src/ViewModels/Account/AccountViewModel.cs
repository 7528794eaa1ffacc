/*
 * Drives the account screen: a header that switches between signed-in and signed-out presentation,
 * a footer with legal links and the app version, and a list of content widgets supplied through
 * the base class. Initialize builds the header, the footer and a developer actions widget before
 * it reloads account state and runs the base initialization. Each time the view appears, the
 * authentication service decides the account state, and a one-shot navigation-state flag can
 * request or suppress the next content load. Tapping the version text toggles the developer
 * widget, which the DataSource setter adds to or removes from whatever collection is assigned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public class AccountViewModel : BaseDynamicContentViewModel
    {
        /// <summary>
        /// Counts every tap on the version text for the life of this view model;
        /// AddDeveloperToolsIfNeeded flips _shouldPresentDeveloperOptions on each multiple of five.
        /// </summary>
        private int _versionTapCount;
        private bool _shouldPresentDeveloperOptions;

        /// <summary>
        /// Built in code by CreateDeveloperActionWidgets rather than loaded as page content. The
        /// same instance is what the DataSource setter looks for, so Contains and Remove match it
        /// by reference.
        /// </summary>
        private ActionsWidgetViewModel developerActionsWidgetViewModel;
        private AccountHeaderViewModel _headerViewModel;
        private AccountFooterViewModel _footerViewModel;
        private AccountState _currentAccountState;

        public override MvxObservableCollection<WidgetViewModel> DataSource
        {
            get => base.DataSource;
            set
            {
                // The widget list is adjusted in place before it reaches the base class. With
                // developer options on, the developer widget is appended once, and the Contains
                // check stops a second copy on reassignment. With them off, it is removed if
                // present, and a null collection is passed through unchanged.
                if (_shouldPresentDeveloperOptions)
                {
                    if (value != null && !value.Contains(developerActionsWidgetViewModel))
                    {
                        value.Add(developerActionsWidgetViewModel);
                    }
                }
                else
                {
                    value?.Remove(developerActionsWidgetViewModel);
                }

                base.DataSource = value;
            }
        }

        public AccountHeaderViewModel HeaderViewModel
        {
            get => _headerViewModel;
            set
            {
                _headerViewModel = value;
                RaisePropertyChanged(() => HeaderViewModel);
            }
        }

        public AccountFooterViewModel FooterViewModel
        {
            get => _footerViewModel;
            set
            {
                _footerViewModel = value;
                RaisePropertyChanged(() => FooterViewModel);
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameAccount;
        /// <summary>
        /// Content widgets whose type is not in this list are the ones the base class can leave out
        /// for this screen; a fresh list is built on each read.
        /// </summary>
        protected override List<Type> SupportedTopLevelWidgetTypes => new List<Type>
        {
            typeof(CarouselWidget),
            typeof(ActionsWidget),
            typeof(ProductCarouselWidget),
            typeof(SearchHistoryWidget),
            typeof(SpacerWidget),
            typeof(HeaderWidget),
            typeof(PreviousOrdersWidget)
        };
        /// <summary>
        /// Dereferences HeaderViewModel, so the header is created if needed when this is set. Initialize
        /// creates it before reloading the account state.
        /// </summary>
        public override AccountState CurrentAccountState
        {
            get => _currentAccountState;
            set
            {
                _currentAccountState = value;
                CreateAccountHeaderViewModelIfNeeded();
                HeaderViewModel.IsAuthenticated = value == AccountState.Autenticated;
                RaisePropertyChanged(() => CurrentAccountState);
                RaisePropertyChanged(() => HeaderViewModel);
            }
        }
        protected override ContentType? PageContentType { get; } = ContentType.Account;
        protected override string WebsitePath { get; } = "redirectto/myaccountpage";

        public AccountViewModel(
            IAuthenticationService authenticationService,
            ILocatorService locatorService,
            ITrackingService trackingService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            IClientService clientService,
            INetworkService networkService,
            ISettingsService settingsService,
            IDeviceService deviceService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            IContentConfigurationService contentConfigurationService,
            IAdminAuthenticationService adminAuthenticationService,
            INavigationState navigationState,
            IMvxMessenger messenger,
            IBiometricAuthenticationService biometricAuthenticationService,
            ISessionService sessionService
            ) : base(websiteService,
                appConfigurationService,
                trackingService,
                clientService,
                deviceService,
                networkService,
                platformService,
                navigationService,
                cartLineService,
                localStorageService,
                contentConfigurationService,
                locatorService,
                authenticationService,
                adminAuthenticationService,
                messenger,
                navigationState,
                settingsService,
                biometricAuthenticationService,
                sessionService
                )
        {
        }

        public async override Task Initialize()
        {
            // When a navigation-state flag has set SkipLoad, the screen keeps its current content
            // and none of the setup below runs.
            if (SkipLoad)
            {
                return;
            }

            HasOverflowMenu = true;
            IsLoading = true;
            // Retry reloads through LoadData, and the message set here is replaced by the
            // account-specific text in ReloadLocalization.
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(() => LoadData(true, true)),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingShop.Localized()
            };
            // Header and footer exist before any awaits so bindings never see them null, and the
            // CurrentAccountState setter relies on the header already existing.
            CreateAccountHeaderViewModelIfNeeded();
            CreateAccountFooterHeaderViewModelIfNeeded();
            // Stays on the captured context, so the developer widget view model is assigned on the
            // UI context before the account state reload that follows.
            await CreateDeveloperActionWidgets().ConfigureAwait(true);
            await ReloadAccountState();
            await base.Initialize().ConfigureAwait(false);
        }

        private async Task CreateDeveloperActionWidgets()
        {
            // Resolved through the locator so its dependencies are injected, then given a widget
            // built entirely in code with the crash-log and developer-settings actions.
            developerActionsWidgetViewModel = locatorService.Construct<ActionsWidgetViewModel>();
            var widget = new ActionsWidget
            {
                Id = "-1",
                Actions = new List<ActionsWidget.Action>
                {
                    new ActionsWidget.Action
                    {
                        Type = ActionType.PostCrashLog
                    },
                    new ActionsWidget.Action
                    {
                        Type = ActionType.DeveloperSettings
                    }
                }
            };
            // The actions list also serves as the child widget list, so both properties reference
            // the same two actions.
            widget.ChildWidgets = widget.Actions;
            developerActionsWidgetViewModel.Widget = widget;
            await developerActionsWidgetViewModel.Initialize().ConfigureAwait(false);
        }

        /// <summary>
        /// The authentication check is made on every appearance, so signing in or out on another
        /// screen is reflected here. The state is assigned only when it differs, which avoids
        /// redundant header updates and property-change events.
        /// </summary>
        public async override void ViewAppearing()
        {
            var desiredAccountState = await authenticationService.IsAuthenticatedAsync()
                                  ? AccountState.Autenticated
                                  : AccountState.NotAuthenticated;

            if (CurrentAccountState != desiredAccountState)
            {
                CurrentAccountState = desiredAccountState;
            }

            // The account state is reloaded only after initialization; on the first appearance
            // Initialize has already done it.
            if (isInitialized)
            {
                await ReloadAccountState();
            }

            // The flag is consumed once and removed. true marks the screen as initialized, clears
            // SkipLoad and shows loading; false sets SkipLoad so the next Initialize returns
            // early. ReloadLocalization consumes the same key, so only the first of the two
            // methods to run sees it.
            if (navigationState.TryGetValue(CoreConstants.AccountShouldReloadKey, out var shouldReload))
            {
                navigationState.Remove(CoreConstants.AccountShouldReloadKey);
                bool shouldReloadBool = (bool)shouldReload;
                isInitialized = shouldReloadBool;
                SkipLoad = !shouldReloadBool;
                IsLoading = shouldReloadBool;
            }

            base.ViewAppearing();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        protected override void ReloadLocalization()
        {
            // Same one-shot flag as in ViewAppearing; here it only sets SkipLoad, and removing the
            // key means ViewAppearing will not see it afterwards.
            if (navigationState.TryGetValue(CoreConstants.AccountShouldReloadKey, out var shouldReload))
            {
                SkipLoad = !(bool)shouldReload;
                navigationState.Remove(CoreConstants.AccountShouldReloadKey);
            }

            base.ReloadLocalization();
            Title = LocalizationConstants.Keyword.Account.Localized();
            if (ErrorLoadingViewModel != null)
            {
                ErrorLoadingViewModel.DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingAccount.Localized();
            }
            UpdateAccountHeaderViewModelTexts();
            UpdateAccountFooterViewModelTexts();
        }

        private void CreateAccountHeaderViewModelIfNeeded()
        {
            if (HeaderViewModel != null)
            {
                return;
            }

            // Created once and reused; the sign-in command goes through SignIn, which handles the
            // offline case.
            HeaderViewModel = new AccountHeaderViewModel(sessionService)
            {
                SignInCommand = new MvxAsyncCommand(SignIn),
                SignedInImage = "account.svg"
            };
        }

        /// <summary>
        /// Declared async void because the unauthenticated description comes from an awaited
        /// site-message lookup with a default text. The account title is set before the await and
        /// the sign-in button text after it, so they can appear at different moments.
        /// </summary>
        private async void UpdateAccountHeaderViewModelTexts()
        {
            CreateAccountHeaderViewModelIfNeeded();
            _headerViewModel.AccountTitle = LocalizationConstants.Keyword.Account.Localized();
            _headerViewModel.NotSignedInfoText = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAccountUnauthenticatedDescription, SiteMessageConstants.DefalutMobileAppAccountUnauthenticatedDescription);
            _headerViewModel.SignInButtonText = LocalizationConstants.Keyword.SignIn.Localized();
        }

        private void CreateAccountFooterHeaderViewModelIfNeeded()
        {
            if (FooterViewModel != null)
            {
                return;
            }

            // A link is available only when its URL is non-empty; a null configuration service
            // also yields false through the null-conditional.
            FooterViewModel = new AccountFooterViewModel
            {
                IsPrivacyPolicyAvailable = !string.IsNullOrEmpty(appConfigurationService?.PrivacyPolicyUrl),
                IsTermsOfUseAvailable = !string.IsNullOrEmpty(appConfigurationService?.TermsOfUseUrl),
                TermsOfUseCommand = new MvxCommand(OpenTermsOfUse),
                PrivacyPolicyCommand = new MvxCommand(OpenPrivacyPolicy),
                VersionTappedCommand = new MvxCommand(AddDeveloperToolsIfNeeded)
            };
            // The nested call back into this method returns early, because FooterViewModel is
            // assigned just above; without that order the two methods would recurse.
            UpdateAccountFooterViewModelTexts();
        }

        private void UpdateAccountFooterViewModelTexts()
        {
            CreateAccountFooterHeaderViewModelIfNeeded();

            FooterViewModel.TermsOfUseText = LocalizationConstants.Keyword.TermsOfUse.Localized();
            FooterViewModel.PrivacyPolicyText = LocalizationConstants.Keyword.PrivacyPolicy.Localized();
            // Combines the localized version label, a single space and the device's current
            // version string.
            FooterViewModel.AppVersionText = LocalizationConstants.Keyword.Version.Localized() + " " + deviceService.CurrentVersion;
        }

        protected async Task SignIn()
        {
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            // Any pending add-to-cart requests are cancelled before leaving for sign-in.
            if (cartLineService.AddToCartRequestsCount != 0)
            {
                cartLineService.CancelAllAddCartLineTasks();
            }
            // After sign-in the Account tab is selected, and bill-to/ship-to selection runs in
            // unrestricted mode.
            await navigationService.Navigate<SignInViewModel, AuthenticationParameter>(new AuthenticationParameter
            {
                SelectedTabAfterSignIn = Menu.TabIndex.Account,
                BillToShipToSelectionModeAfterSignIn = BillToShipTo.Confirmation.BillToShipToSelectionMode.UnrestrictedLoginBillToShipToSelection
            }).ConfigureAwait(false);
        }

        private void OpenPrivacyPolicy()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewPrivacyPolicy, ScreenName));
            platformService.DisplayUrl(appConfigurationService.PrivacyPolicyUrl);
        }

        private void OpenTermsOfUse()
        {
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewTermsOfUse, ScreenName));
            platformService.DisplayUrl(appConfigurationService.TermsOfUseUrl);
        }

        private void AddDeveloperToolsIfNeeded()
        {
            // The counter is incremented before the check, so taps 1 to 4 return; tap 5 turns
            // developer options on and tap 10 turns them off again.
            if (++_versionTapCount % 5 != 0)
            {
                return;
            }

            _shouldPresentDeveloperOptions = !_shouldPresentDeveloperOptions;

            // Assigning the current collection back to itself reruns the setter above, which adds
            // or removes the developer widget according to the flag just toggled.
            DataSource = DataSource;
        }
    }
}
