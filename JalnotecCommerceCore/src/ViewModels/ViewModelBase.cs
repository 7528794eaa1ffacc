/*
 * Provides the shared base for screen view models: it holds the platform and data services,
 * exposes bindable state such as loading, offline and banner flags, and logs each lifecycle step
 * and property change. Initialize starts fetching the alert texts and checks connectivity, while
 * ViewAppearing rechecks connectivity, reloads texts when the language has changed and syncs the
 * adding-to-cart banner. Alert helpers, the overflow menu with its view-on-website action, and
 * saving the list or grid preference build on those services. Two narrower classes fix the result
 * type to DefaultResult and then the parameter type to DefaultParameter.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Both type arguments are restricted to reference types.
    /// </summary>
    public class ViewModelBase<TParameter, TResult> : MvxViewModel<TParameter, TResult>, ActionsWidgetViewModel.IWebsiteViewable
        where TParameter : class
        where TResult : class
    {
        protected readonly IWebsiteService websiteService;

        protected readonly ICartLineService cartLineService;

        protected readonly ISettingsService settingsService;

        protected readonly IAppConfigurationService appConfigurationService;

        /// <summary>
        /// Neither constructor sets this field; ReloadLocalizationIfNeeded resolves it from the IoC
        /// container the first time it runs.
        /// </summary>
        protected ILocalizationService localizationService;

        protected readonly ITrackingService trackingService;

        protected readonly IClientService clientService;

        protected readonly IDeviceService deviceService;

        /// <summary>
        /// Gets or sets a value indicating whether this view has an offline banner.
        /// </summary>
        protected bool HasOfflineBanner { get; set; } = true;

        protected readonly INetworkService networkService;

        protected readonly IPlatformService platformService;

        protected readonly ILocalStorageService localStorageService;

        protected readonly IMvxNavigationService navigationService;

        /// <summary>
        /// Set only by the parameterless constructor, to the runtime type's short name, and used as
        /// the tag in lifecycle and property-change log lines.
        /// </summary>
        protected string typeName;

        protected const string ListPresentationModePreferenceBaseKey = "ListPresentationKey";

        private readonly Regex digitsOnly = new Regex(@"[^\d]");

        /// <summary>
        /// The language the texts were last loaded for; it is null until the first
        /// ReloadLocalizationIfNeeded call, so that first call always reloads.
        /// </summary>
        private Language currentLanguage;

        /// <summary>
        /// Starts as ListView; ShowListView and ShowGridView change it and persist the choice.
        /// </summary>
        private ListPresentationMode listPresentationMode = ListPresentationMode.ListView;

        private string noConnectionMessageTitle;

        private string noConnectionMessageDescription;

        private string serverCommunicationErrorMessage;

        private string title;

        private bool isLoading;

        private bool isOffline;

        private bool showOfflineMessage;

        private bool showOfflineBanner;

        private bool showAddingToCartBanner;

        private bool hasOverflowMenu;

        private MvxCommand<object> overflowMenuCommand;

        private MvxCommand cancelCommand;

        private bool dataLoaded;

        private bool doesDataLoadingFailed;

        private string cancelButtonText;

        private ErrorLoadingViewModel errorLoadingViewModel;

        /// <summary>
        /// Stores the injected services as given; unlike the parameterless constructor, it neither
        /// sets typeName nor subscribes to the cart line service's slow-adding event.
        /// </summary>
        public ViewModelBase(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService)
        {
            this.websiteService = websiteService;
            this.appConfigurationService = appConfigurationService;
            this.trackingService = trackingService;
            this.clientService = clientService;
            this.deviceService = deviceService;
            this.networkService = networkService;
            this.platformService = platformService;
            this.navigationService = navigationService;
            this.cartLineService = cartLineService;
            this.localStorageService = localStorageService;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Gets or sets whether the View has implemented the Load() method. If it does not, this
        /// value should be true
        /// </summary>
        public virtual bool SkipLoad { get; set; }

        /// <summary>
        /// Path handed to GetAuthorizedURL by ViewOnWebsite; it is null unless a subclass overrides
        /// it.
        /// </summary>
        protected virtual string WebsitePath
        {
            get { return null; }
        }

        /// <summary>
        /// Screen name attached to the view-on-website analytics event; it is null unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual string ScreenName
        {
            get { return null; }
        }

        /// <summary>
        /// Storage key that ShowListView and ShowGridView save under, so subclasses that call them
        /// override this null default.
        /// </summary>
        protected virtual string ListPresentationModePreferenceKey
        {
            get { return null; }
        }

        /// <summary>
        /// Gets or sets the title of the view that appears in the navigation bar.
        /// </summary>
        public string Title
        {
            get { return title; }

            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// The View is executing a long running task
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }

            set
            {
                // Only the true-to-false transition marks data as loaded: false to true or false
                // to false leave DataLoaded unchanged, and nothing here ever clears it.
                if (isLoading && !value)
                {
                    DataLoaded = true;
                }

                isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        public bool IsOffline
        {
            get { return isOffline; }

            set
            {
                isOffline = value;
                RaisePropertyChanged(() => IsOffline);
            }
        }

        /// <summary>
        /// Should The View shows the offline message inline or via popop
        /// </summary>
        public bool ShowOfflineMessage
        {
            get { return showOfflineMessage; }

            set
            {
                showOfflineMessage = value;
                RaisePropertyChanged(() => ShowOfflineMessage);
            }
        }

        public bool ShowOfflineBanner
        {
            get { return showOfflineBanner; }

            set
            {
                showOfflineBanner = value;
                RaisePropertyChanged(() => ShowOfflineBanner);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewModelBase{TParameter, TResult}"/> shows adding cart lines banner.
        /// </summary>
        /// <value>
        ///   <c>true</c> if show adding cart lines banner; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAddingToCartBanner
        {
            get { return showAddingToCartBanner; }

            set
            {
                showAddingToCartBanner = value;
                RaisePropertyChanged(() => ShowAddingToCartBanner);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewModelBase{TParameter, TResult}"/> has overflow menu.
        /// </summary>
        /// <value>
        ///   <c>true</c> if has overflow menu; otherwise, <c>false</c>.
        /// </value>
        public bool HasOverflowMenu
        {
            get { return hasOverflowMenu; }

            set
            {
                hasOverflowMenu = value;
                RaisePropertyChanged(() => HasOverflowMenu);
            }
        }

        /// <summary>
        /// Gets or sets the current list presentaion mode.
        /// </summary>
        public ListPresentationMode ListPresentationMode
        {
            get { return listPresentationMode; }

            set
            {
                listPresentationMode = value;
                RaisePropertyChanged(() => ListPresentationMode);
            }
        }

        public MvxCommand<object> OverflowMenuCommand
        {
            get
            {
                // Lazily created and cached; the command argument is forwarded to
                // DisplayOverflowMenu as the sender for the tool menu.
                overflowMenuCommand = overflowMenuCommand ?? new MvxCommand<object>(DisplayOverflowMenu);
                return overflowMenuCommand;
            }
        }

        public MvxCommand CancelCommand
        {
            get
            {
                // Cached command that calls the virtual Cancel, which does nothing unless a
                // subclass overrides it.
                cancelCommand = cancelCommand ?? new MvxCommand(Cancel);
                return cancelCommand;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewModelBase{TParameter, TResult}"/> is dataloaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if dataloaded; otherwise, <c>false</c>.
        /// </value>
        public bool DataLoaded
        {
            get { return dataLoaded; }

            set
            {
                dataLoaded = value;
                RaisePropertyChanged(() => DataLoaded);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether data loading of this <see cref="ViewModelBase{TParameter, TResult}"/> failed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if data loading failed; otherwise, <c>false</c>.
        /// </value>
        public bool DoesDataLoadingFailed
        {
            get { return doesDataLoadingFailed; }

            set
            {
                doesDataLoadingFailed = value;
                RaisePropertyChanged(() => DoesDataLoadingFailed);
            }
        }

        public string CancelButtonText
        {
            get { return cancelButtonText; }

            set
            {
                cancelButtonText = value;
                RaisePropertyChanged(() => CancelButtonText);
            }
        }

        public ErrorLoadingViewModel ErrorLoadingViewModel
        {
            get { return errorLoadingViewModel; }

            set
            {
                errorLoadingViewModel = value;
                RaisePropertyChanged(() => ErrorLoadingViewModel);
            }
        }

        /// <summary>
        /// The parameterless path resolves services from the IoC container instead of taking them
        /// as arguments.
        /// </summary>
        public ViewModelBase()
        {
            var viewType = GetType();
            // Uses the runtime type, so log lines name the concrete subclass rather than this base
            // class.
            typeName = viewType.Name;
            Logger.LogInfo("{0} : ViewModelBase ", viewType.FullName);
            appConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
            cartLineService = Mvx.IoCProvider.Resolve<ICartLineService>();
            clientService = Mvx.IoCProvider.Resolve<IClientService>();
            deviceService = Mvx.IoCProvider.Resolve<IDeviceService>();
            navigationService = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            networkService = Mvx.IoCProvider.Resolve<INetworkService>();
            platformService = Mvx.IoCProvider.Resolve<IPlatformService>();
            settingsService = Mvx.IoCProvider.Resolve<ISettingsService>();
            websiteService = Mvx.IoCProvider.Resolve<IWebsiteService>();
            trackingService = Mvx.IoCProvider.Resolve<ITrackingService>();
            localStorageService = Mvx.IoCProvider.Resolve<ILocalStorageService>();
            // ViewDestroy removes this subscription when the view is finishing; while it stays
            // attached, the service's event holds a reference to this view model.
            cartLineService.OnIsAddingToCartSlowChange += OnCurrentlyAddingCartLinesPropertyChange;
        }

        private void ReloadLocalizationIfNeeded()
        {
            // Resolved lazily because neither constructor assigns it.
            if (localizationService == null)
            {
                localizationService = Mvx.IoCProvider.Resolve<ILocalizationService>();
            }

            Language current = localizationService.GetCurrentLanguage();
            // Reloads on the first call and whenever the service reports a language that compares
            // unequal, using Language's != operator, to the stored one.
            if (currentLanguage == null || currentLanguage != current)
            {
                currentLanguage = current;
                ReloadLocalization();
            }
        }

        /// <summary>
        /// The overridden function must be reload itself localization
        /// </summary>
        protected virtual void ReloadLocalization()
        {
            // The default behaviour refetches the alert texts; overrides that do not call base
            // skip that fetch on a language change.
            LoadSiteMessage();
        }

        protected void RefreshOnlineStatus()
        {
            // The banner shows only when the device is offline and the screen allows it; for
            // example, offline with HasOfflineBanner false gives IsOffline true but
            // ShowOfflineBanner false.
            IsOffline = !networkService.IsOnline();
            ShowOfflineBanner = IsOffline && HasOfflineBanner;
            Logger.LogDebug("IsOffline  {0} ", IsOffline);
        }

        /// <summary>
        /// Prepare (and configure) the viewmodel (should only contain light weight loads)
        /// </summary>
        /// <param name="parameter"></param>
        public override void Prepare(TParameter parameter)
        {
        }

        /// <summary>
        /// This method and MakeResetStackParameter each build a new bundle on every call, holding a
        /// single entry, so one caller's bundle is never shared with another.
        /// </summary>
        protected MvxBundle MakeRootPresenterParameter()
        {
            return new MvxBundle(new Dictionary<string, string> { { "Presenter", "Root" } });
        }

        protected MvxBundle MakeResetStackParameter()
        {
            return new MvxBundle(new Dictionary<string, string> { { "ResetStack", string.Empty } });
        }

        public override Task Initialize()
        {
            // LoadSiteMessage is not awaited; its three texts are assigned as each lookup
            // completes, which may be after this method has returned.
            LoadSiteMessage();
            RefreshOnlineStatus();
            return base.Initialize();
        }

        private async void LoadSiteMessage()
        {
            // Only load site message if we have a connection to the website.
            if (!string.IsNullOrEmpty(appConfigurationService.Domain))
            {
                // The three lookups run one after another, and each passes a built-in default
                // alongside the site message name.
                noConnectionMessageTitle = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAlertNoInternet, SiteMessageConstants.DefaultMobileAppAlertNoInternet);
                noConnectionMessageDescription = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAlertNoInternetDescription, SiteMessageConstants.DefaultMobileAppAlertNoInternetDescription);
                serverCommunicationErrorMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAlertCommunicationError, SiteMessageConstants.DefaultMobileAppAlertCommunicationError);
            }
        }

        /// <summary>
        /// Runs on every appearance, not only the first, so connectivity and language are rechecked
        /// whenever the screen shows again.
        /// </summary>
        public override void ViewAppearing()
        {
            Logger.LogInfo("ViewAppearing {0} ", typeName);
            RefreshOnlineStatus();
            ReloadLocalizationIfNeeded();
            // Read directly because the change event reports only later changes, so a state change
            // made while the view was hidden is still reflected here.
            ShowAddingToCartBanner = cartLineService.IsAddingToCartSlow;
            base.ViewAppearing();
        }

        public override void ViewAppeared()
        {
            Logger.LogInfo("ViewAppeared {0} ", typeName);
            base.ViewAppeared();
        }

        public override void ViewCreated()
        {
            Logger.LogInfo("ViewCreated {0} ", typeName);
            base.ViewCreated();
        }

        public override void ViewDisappeared()
        {
            Logger.LogInfo("ViewDisappeared {0} ", typeName);
            base.ViewDisappeared();
        }

        public override void ViewDisappearing()
        {
            Logger.LogInfo("ViewDisappearing {0} ", typeName);
            base.ViewDisappearing();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            Logger.LogInfo("ViewDestroy {0} ", typeName);

            // When the view is torn down without finishing, the handler stays attached and keeps
            // updating the banner flag.
            if (viewFinishing)
            {
                // remove event handler for cartLines that are added
                cartLineService.OnIsAddingToCartSlowChange -= OnCurrentlyAddingCartLinesPropertyChange;
            }

            base.ViewDestroy(viewFinishing);
        }

        public override Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Each change is logged with the screen tag, and the null-conditional lets a null
            // argument reach the log call without failing.
            Logger.LogDebug("RaisePropertyChanged {0} {1}", typeName, changedArgs?.PropertyName);
            return base.RaisePropertyChanged(changedArgs);
        }

        /// <summary>
        /// Fires when currently adding cart lines property changes. Show or hide adding to cart banner.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentlyAddingCartLinesPropertyChange(object sender, System.EventArgs e)
        {
            // Mirrors the service's slow-adding state into the bindable banner flag each time the
            // service raises the event.
            ShowAddingToCartBanner = cartLineService.IsAddingToCartSlow;
        }

        public void DisplayOfflinePopup()
        {
            // Uses the texts fetched by LoadSiteMessage, so it shows whatever those fields hold if
            // that fetch was skipped for an empty domain or has not finished yet.
            platformService.DisplayNoResultAlert(noConnectionMessageTitle, noConnectionMessageDescription, LocalizationConstants.Keyword.OK.Localized());
        }

        public async Task DisplayCameraAccessAlert()
        {
            var cameraAcessDenied = await websiteService.GetSiteMessage(SiteMessageConstants.NameMobileAppAlertCameraAcessDenied, SiteMessageConstants.DefaultMobileAppAlertCameraAcessDenied);
            // The Settings button is the confirming choice, so AlertAction.Ok opens the app's
            // settings page and any other result does nothing.
            var result = await platformService.DisplayAlertAsync(string.Empty, cameraAcessDenied, LocalizationConstants.Keyword.Settings.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            if (result == AlertAction.Ok)
            {
                platformService.GoTo(AppGoToOptions.Settings);
            }
        }

        public void DisplayDataErrorPopup()
        {
            platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), serverCommunicationErrorMessage, LocalizationConstants.Keyword.OK.Localized());
        }

        public async Task<ProductSettings> GetProductSettings()
        {
            // Check if product setting is null then display the dialog
            var productSettings = await settingsService.GetProductSettingsAsync();
            // Allows one retry at most: a null from the dialog path, whether from dismissing it or
            // from a second failed fetch, is returned to the caller.
            if (productSettings == null)
            {
                productSettings = await DisplayReloadSettingDialog();
            }
            return productSettings;
        }

        public async Task<ProductSettings> DisplayReloadSettingDialog()
        {
            // Passes null as the last button text; only AlertAction.Ok triggers a refetch, and any
            // other result returns null.
            var result = await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.Error.Localized(), serverCommunicationErrorMessage, LocalizationConstants.Keyword.Retry.Localized(), null);
            if (result == AlertAction.Ok)
            {
                var productSettings = await settingsService.GetProductSettingsAsync();
                return productSettings;
            }
            return null;
        }

        protected virtual IToolMenu GetOverflowToolMenu()
        {
            // The default menu has one item, which runs ViewOnWebsite; subclasses may return a
            // different menu or null.
            var menu = new ToolMenu
            {
                Items = new List<IToolMenuItem>
                {
                    new ToolMenuItem
                    {
                        Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                        IsSelected = false,
                        Action = ViewOnWebsite
                    }
                }
            };

            return menu;            
        }

        public void DisplayOverflowMenu(object sender)
        {
            var menu = GetOverflowToolMenu();
            // A null menu from an override means nothing is displayed.
            if (menu != null)
            {
                platformService.DisplayToolMenu(menu, sender);
            }
        }

        protected virtual void Cancel()
        {
        }

        public async void ViewOnWebsite()
        {
            Logger.LogInfo("ViewOnWebsite {0} WebsitePath: {1} ", typeName, WebsitePath);

            // The path comes from the overridable WebsitePath, and a null URL is handled as a
            // communication failure by showing the data error popup.
            var currentPageUrl = await websiteService.GetAuthorizedURL(WebsitePath);
            if (currentPageUrl != null)
            {
                // The event records the URL under this screen's ScreenName before the page is
                // opened.
                var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewOnWebsite, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyUrl, currentPageUrl);

                trackingService.TrackEvent(analyticsEvent);

                platformService.DisplayUrl(currentPageUrl);
            }
            else
            {
                DisplayDataErrorPopup();
            }
        }

        protected void ShowListView()
        {
            ListPresentationMode = ListPresentationMode.ListView;
            // Stored as the enum's integer value under ListPresentationModePreferenceKey, so any
            // reader has to convert it back to ListPresentationMode.
            localStorageService.Save(ListPresentationModePreferenceKey, (int)ListPresentationMode);
        }

        protected void ShowGridView()
        {
            ListPresentationMode = ListPresentationMode.GridView;
            localStorageService.Save(ListPresentationModePreferenceKey, (int)ListPresentationMode);
        }

        /// <summary>
        /// If the user chooses to sign in, it opens SignInViewModel with the tab, selection mode
        /// and reloadMainView passed through AuthenticationParameter; cancelling does nothing.
        /// </summary>
        public virtual async Task DisplayNotSignedInAlert(string message, TabIndex tabIndex, BillToShipToSelectionMode selectionMode, bool reloadMainView)
        {
            var result = await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.NotSignedIn.Localized(), message, LocalizationConstants.Keyword.SignIn.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            if (result == AlertAction.Ok)
            {
                await navigationService.Navigate<AuthenticationParameter>(
                    typeof(SignInViewModel),
                    new AuthenticationParameter
                    {
                        SelectedTabAfterSignIn = tabIndex,
                        BillToShipToSelectionModeAfterSignIn = selectionMode,
                        WillNotReloadMainViewModelAfterSignIn = reloadMainView
                    });
            }
        }
    }

    /// <summary>
    /// Fixes the result type to DefaultResult and offers only the constructor that takes injected
    /// services.
    /// </summary>
    public class ViewModelBase<TParameter> : ViewModelBase<TParameter, DefaultResult>
        where TParameter : class
    {
        public ViewModelBase(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }
    }

    /// <summary>
    /// Fixes the parameter type to DefaultParameter on top of the DefaultResult layer.
    /// </summary>
    public class ViewModelBase : ViewModelBase<DefaultParameter>
    {
        public ViewModelBase(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
        }
    }
}
