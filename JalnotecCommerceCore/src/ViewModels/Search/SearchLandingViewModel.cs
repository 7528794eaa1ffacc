using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Jalnotec.Commerce.Core.ViewModels.Search
{
    /// <summary>
    /// Search tab page; renders the content widgets of the search landing page and offers a search
    /// bar that opens the search screen, either with the typed query or straight into scanning.
    /// </summary>
    public class SearchLandingViewModel : BaseDynamicContentViewModel
    {
        private SearchBarViewModel searchBarViewModel;

        protected override string ScreenName => AnalyticsConstants.ScreenNameSearch;
        protected override TabIndex CurrentTabIndex => TabIndex.Search;

        /// <summary>
        /// Top-level widgets of any type not in this list are not offered by this page; a new list
        /// is built on every read.
        /// </summary>
        protected override List<Type> SupportedTopLevelWidgetTypes =>
            new List<Type>
            {
                typeof(CarouselWidget),
                typeof(ActionsWidget),
                typeof(ProductCarouselWidget),
                typeof(SearchHistoryWidget),
                typeof(SpacerWidget),
                typeof(HeaderWidget)
            };

        protected override string WebsitePath { get; } = "/";
        protected override ContentType? PageContentType { get; } = ContentType.SearchLanding;

        public SearchBarViewModel SearchBarViewModel
        {
            get => searchBarViewModel;
            set
            {
                searchBarViewModel = value;
                RaisePropertyChanged(() => SearchBarViewModel);
            }
        }

        public SearchLandingViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, IContentConfigurationService contentConfigurationService, ILocatorService locatorService, IAuthenticationService authenticationService, IAdminAuthenticationService adminAuthenticationService, INavigationState navigationState, IMvxMessenger messenger, ISettingsService settingsService, IBiometricAuthenticationService biometricAuthenticationService, ISessionService sessionService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, contentConfigurationService, locatorService, authenticationService, adminAuthenticationService, messenger, navigationState, settingsService, biometricAuthenticationService, sessionService)
        {
        }

        public override async Task Initialize()
        {
            Title = LocalizationConstants.Keyword.SearchLandingTitle.Localized();
            HasOverflowMenu = true;
            // The search bar only hands the query or the scan request on to the search screen; it
            // does no searching of its own.
            SearchBarViewModel = new SearchBarViewModel
            {
                Title = Title,
                SearchCommand = new MvxAsyncCommand<string>(OpenSearch),
                ScanCommand = new MvxAsyncCommand(OpenScanner),
                OverflowCommand = OverflowMenuCommand,
                FilteringEnabled = false,
                SortingEnabled = false
            };
            // Retry calls LoadData with both flags true, so a failed load is fetched again rather
            // than served from what was loaded before.
            ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(() => LoadData(true, true)),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingSearchLanding.Localized()
            };

            // Title, the search bar and the error view model are set before base initialization
            // so they exist if the first load fails.
            await base.Initialize();
        }

        /// <summary>
        /// async void: the caller cannot await this, so the reload flag must be read and removed
        /// before base.ReloadLocalization starts the reload.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            // The flag is set by the search screen, sign-in, sign-out and the languages screen;
            // removing it makes it apply to one reload only.
            if (navigationState.TryGetValue(CoreConstants.SearchShouldReloadKey, out var shouldReload))
            {
                // A stored false skips the reload; with no flag stored, SkipLoad keeps its current
                // value.
                SkipLoad = !(bool)shouldReload;
                navigationState.Remove(CoreConstants.SearchShouldReloadKey);
            }

            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.SearchLandingTitle.Localized();
            ErrorLoadingViewModel.DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingSearchLanding.Localized();
            if (SearchBarViewModel != null)
            {
                SearchBarViewModel.Title = Title;
                SearchBarViewModel.SearchHint = LocalizationConstants.Keyword.Search.Localized();
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
        }

        public override void ViewAppearing()
        {
            // Only before initialization: a reload requested before the page first loaded is
            // consumed here, so ReloadLocalization will not see the flag again.
            if (!isInitialized && navigationState.TryGetValue(CoreConstants.SearchShouldReloadKey, out var shouldReload))
            {
                navigationState.Remove(CoreConstants.SearchShouldReloadKey);
                var shouldReloadBool = (bool)shouldReload;
                isInitialized = shouldReloadBool;
                SkipLoad = !shouldReloadBool;
                IsLoading = shouldReloadBool;
            }

            base.ViewAppearing();
        }

        /// <summary>
        /// Opens the search screen. A typed query is searched at once; an empty one opens the
        /// screen with the search field focused.
        /// </summary>
        private async Task OpenSearch(string searchQuery)
        {
            var parameter = new ProductListViewModelParameter
            {
                ListType = ProductListViewModelParameter.ProductListType.SearchProducts,
                SearchQuery = string.IsNullOrWhiteSpace(searchQuery) ? null : searchQuery.Trim()
            };

            await navigationService.Navigate<ProductListViewModelParameter>(typeof(SearchViewModel), parameter);
        }

        /// <summary>
        /// Opens the search screen with the barcode scanner shown once it appears.
        /// </summary>
        private async Task OpenScanner()
        {
            var parameter = new ProductListViewModelParameter
            {
                ListType = ProductListViewModelParameter.ProductListType.SearchProducts,
                ShouldInitiateScanning = true
            };

            await navigationService.Navigate<ProductListViewModelParameter>(typeof(SearchViewModel), parameter);
        }
    }
}
