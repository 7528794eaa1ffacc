namespace Jalnotec.Commerce.Core.ViewModels.Settings
{
    #region

    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;

    #endregion

    /// <summary>
    /// Store address picker. A typed domain is accepted only when the store answers at it; it is
    /// then saved for the next start, both API clients are pointed at it and the app preloads
    /// the store from scratch.
    /// </summary>
    public class DomainSelectViewModel : ViewModelBase<DomainSelectParameter>
    {
        /// <summary>
        /// The same key AppStart reads the saved domain from.
        /// </summary>
        private const string DomainKey = "DomainKey";

        private readonly IAdminClientService adminClientService;
        private string headerText;
        private string descriptionText;
        private string domainHint;
        private string domain;
        private string validateButtonText;
        private bool canCancel = true;
        private MvxAsyncCommand validateCommand;

        public DomainSelectViewModel(
            IAdminClientService adminClientService,
            ILocalizationService localizationService,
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
            this.adminClientService = adminClientService;
            this.localizationService = localizationService;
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

        public string DomainHint
        {
            get => this.domainHint;
            set
            {
                this.domainHint = value;
                this.RaisePropertyChanged(() => this.DomainHint);
            }
        }

        /// <summary>
        /// The store address as typed, for example "store.example.com" or
        /// "http://127.0.0.1:5080".
        /// </summary>
        public string Domain
        {
            get => this.domain;
            set
            {
                this.domain = value;
                this.RaisePropertyChanged(() => this.Domain);
            }
        }

        public string ValidateButtonText
        {
            get => this.validateButtonText;
            set
            {
                this.validateButtonText = value;
                this.RaisePropertyChanged(() => this.ValidateButtonText);
            }
        }

        /// <summary>
        /// Whether the screen offers a way back; false when there is no store to go back to.
        /// Opened without a parameter, as from the sign-in screen, it can be left.
        /// </summary>
        public bool CanCancel
        {
            get => this.canCancel;
            set
            {
                this.canCancel = value;
                this.RaisePropertyChanged(() => this.CanCancel);
            }
        }

        public MvxAsyncCommand ValidateCommand => this.validateCommand = this.validateCommand ?? new MvxAsyncCommand(this.ValidateDomain);

        protected override string ScreenName => AnalyticsConstants.ScreenNameDomainSelect;

        public override void Prepare(DomainSelectParameter parameter)
        {
            base.Prepare(parameter);

            this.CanCancel = parameter?.CanCancel ?? true;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // A store already chosen is offered again, so a one-letter fix needs no retyping.
            this.Domain = this.localStorageService.Load(DomainKey);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName));
        }

        /// <summary>
        /// Like the launch screen, the texts are the built-in ones: there is no store yet to fetch
        /// its own messages from.
        /// </summary>
        protected override void ReloadLocalization()
        {
            this.HeaderText = LocalizationConstants.Keyword.ExistingCustomers.Localized();
            this.DescriptionText = SiteMessageConstants.DefaultMobileAppSelectDomainDescription.Localized();
            this.DomainHint = LocalizationConstants.Keyword.EnterDomainHint.Localized();
            this.ValidateButtonText = LocalizationConstants.Keyword.UseECommerceWebsite.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
        }

        protected override void Cancel()
        {
            base.Cancel();

            if (this.CanCancel)
            {
                this.navigationService.Close(this, new DefaultResult { IsCancel = true });
            }
        }

        private async Task ValidateDomain()
        {
            var newDomain = this.Domain?.Trim().TrimEnd('/');
            if (string.IsNullOrEmpty(newDomain))
            {
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.InvalidDomain.Localized(), LocalizationConstants.Keyword.EnterDomainHint.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            var previousDomain = this.clientService.Host;
            var previousAdminDomain = this.adminClientService.Host;

            this.IsLoading = true;
            this.platformService.DisplayLoadingIndicator();

            var isReachable = false;
            try
            {
                // Both clients have to point at the new store before it is asked anything.
                this.clientService.Host = newDomain;
                this.adminClientService.Host = newDomain;
                isReachable = this.clientService.Url != null && await this.websiteService.GetWebsite() != null;
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
            }
            finally
            {
                this.platformService.RemoveLoadingIndicator();
                this.IsLoading = false;
            }

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventSelectDomain, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyDomain, newDomain)
                .WithProperty(AnalyticsConstants.EventPropertySuccessful, isReachable));

            if (!isReachable)
            {
                // The clients go back to the store they used before, which may be none.
                this.clientService.Host = previousDomain;
                this.adminClientService.Host = previousAdminDomain;
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.InvalidDomain.Localized(), LocalizationConstants.Keyword.DomainWebsiteNotResponding.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // Another store's language does not apply to this one.
            if (!string.Equals(this.localStorageService.Load(DomainKey), newDomain, StringComparison.OrdinalIgnoreCase))
            {
                await this.localizationService.RemoveCurrentLanguage();
            }

            this.localStorageService.Save(DomainKey, newDomain);

            // The preload screen becomes the new root, so going back never returns here.
            await this.navigationService.Navigate<PreloadViewModel>(this.MakeRootPresenterParameter());
        }
    }
}
