/*
 * A generic base view model for a paged, map-based location finder, bridging map gestures, text
 * search and a stored search history to a data load that subclasses provide by overriding LoadData
 * and Reset. Two regions drive it: userSelectRegion follows what the map reports, and searchRegion
 * is what the next load queries. Each new search calls Reset, moves searchRegion, then calls
 * LoadData. Text searches are saved to history, resolved to coordinates by the places service, and
 * then reloaded around that point. Initialize runs the first load and then fills the history list,
 * which is refreshed again after each text search and after clearing.
 */
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// All three type parameters must be reference types and are passed straight to
    /// PagingViewModelBase.
    /// </summary>
    public class BaseLocationFinderViewModel<TParameter, TModel, TResult> : PagingViewModelBase<TParameter, TModel, TResult> where TParameter : class where TModel : class where TResult : class
    {
        protected readonly IPermissionsService permissionsService;
        protected readonly IMapService mapService;
        protected readonly IGooglePlacesService googlePlacesService;
        protected readonly ILocationSearchHistoryService locationSearchHistoryService;
        /// <summary>
        /// The region handed to the next LoadData. Once SearchNewRegion runs, this is the same
        /// object the caller passed in, so ReloadData's in-place edits also appear through that
        /// reference.
        /// </summary>
        protected MapSearchRegion searchRegion;
        /// <summary>
        /// Last region reported by the map, or the region given to SearchWithUserLocation. It stays
        /// null until one of these arrives.
        /// </summary>
        protected MapSearchRegion userSelectRegion;

        /// <summary>
        /// ShowUserLocation sets this to true only when location permission is granted, and to
        /// false otherwise.
        /// </summary>
        private bool isUserLocationEnabled;
        public bool IsUserLocationEnabled
        {
            get => isUserLocationEnabled;
            set
            {
                isUserLocationEnabled = value;
                RaisePropertyChanged(() => IsUserLocationEnabled);
            }
        }

        private bool shouldShowUserLocation;
        public bool ShouldShowUserLocation
        {
            get => shouldShowUserLocation;
            set
            {
                shouldShowUserLocation = value;
                RaisePropertyChanged(() => ShouldShowUserLocation);
            }
        }

        private string searchBarPlaceholder;
        public string SearchBarPlaceholder
        {
            get => searchBarPlaceholder;
            set
            {
                searchBarPlaceholder = value;
                RaisePropertyChanged(() => SearchBarPlaceholder);
            }
        }

        private string searchThisAreaButtonTitle;
        public string SearchThisAreaButtonTitle
        {
            get => searchThisAreaButtonTitle;
            set
            {
                searchThisAreaButtonTitle = value;
                RaisePropertyChanged(() => SearchThisAreaButtonTitle);
            }
        }

        /// <summary>
        /// Cleared in Initialize, then recomputed on every map region change by UserChangeRegion.
        /// </summary>
        private bool searchThisAreaButtonEnable;
        public bool SearchThisAreaButtonEnable
        {
            get => searchThisAreaButtonEnable;
            set
            {
                searchThisAreaButtonEnable = value;
                RaisePropertyChanged(() => SearchThisAreaButtonEnable);
            }
        }

        private MvxCommand<MapSearchRegion> userChangeRegionCommand;
        /// <summary>
        /// Like the other commands here, it is built on first access and cached in its backing
        /// field.
        /// </summary>
        public MvxCommand<MapSearchRegion> UserChangeRegionCommand =>
            userChangeRegionCommand = userChangeRegionCommand ?? (userChangeRegionCommand = new MvxCommand<MapSearchRegion>(UserChangeRegion));

        private MvxAsyncCommand searchThisAreaCommand;
        public MvxAsyncCommand SearchThisAreaCommand =>
            searchThisAreaCommand = searchThisAreaCommand ?? (searchThisAreaCommand = new MvxAsyncCommand(SearchThisArea));

        private string noSearchResultsFoundText;
        public string NoSearchResultsFoundText
        {
            get => noSearchResultsFoundText;
            set
            {
                noSearchResultsFoundText = value;
                RaisePropertyChanged(() => NoSearchResultsFoundText);
            }
        }

        private MvxAsyncCommand showUserLocationCommand;
        public MvxAsyncCommand ShowUserLocationCommand =>
            showUserLocationCommand = showUserLocationCommand ?? (showUserLocationCommand = new MvxAsyncCommand(ShowUserLocation));

        private MvxAsyncCommand<MapSearchRegion> searchWithUserLocationCommand;
        public MvxAsyncCommand<MapSearchRegion> SearchWithUserLocationCommand =>
            searchWithUserLocationCommand = searchWithUserLocationCommand ?? (searchWithUserLocationCommand = new MvxAsyncCommand<MapSearchRegion>(SearchWithUserLocation));

        private MvxAsyncCommand<string> searchLocationCommand;
        public MvxAsyncCommand<string> SearchLocationCommand =>
            searchLocationCommand = searchLocationCommand ?? (searchLocationCommand = new MvxAsyncCommand<string>(SearchLocation));

        private MvxAsyncCommand<object> selectSearchHistoryItemCommand;
        /// <summary>
        /// Items are typed as object, but SelectionSearchHistoryItem acts only on strings.
        /// </summary>
        public MvxAsyncCommand<object> SelectSearchHistoryItemCommand =>
            selectSearchHistoryItemCommand = selectSearchHistoryItemCommand ?? (selectSearchHistoryItemCommand = new MvxAsyncCommand<object>(SelectionSearchHistoryItem));

        private MvxAsyncCommand clearSearchHistoryCommand;
        /// <summary>
        /// Can-execute reads EnableClearHistoryButton, which LoadSearchHistoryDataSource sets after
        /// each history load.
        /// </summary>
        public MvxAsyncCommand ClearSearchHistoryCommand =>
            clearSearchHistoryCommand = clearSearchHistoryCommand ?? (clearSearchHistoryCommand = new MvxAsyncCommand(ClearSearchHistory, () => EnableClearHistoryButton));

        /// <summary>
        /// Replaced wholesale on each history load. It keeps its previous contents when the service
        /// returns null.
        /// </summary>
        private MvxObservableCollection<object> searchHistoryItems;
        public MvxObservableCollection<object> SearchHistoryItems
        {
            get => searchHistoryItems;
            set
            {
                searchHistoryItems = value;
                RaisePropertyChanged(() => SearchHistoryItems);
            }
        }

        private string searchHistoryTitle;
        public string SearchHistoryTitle
        {
            get => searchHistoryTitle;
            set
            {
                searchHistoryTitle = value;
                RaisePropertyChanged(() => SearchHistoryTitle);
            }
        }

        private string clearHistoryButtonTitle;
        public string ClearHistoryButtonTitle
        {
            get => clearHistoryButtonTitle;
            set
            {
                clearHistoryButtonTitle = value;
                RaisePropertyChanged(() => ClearHistoryButtonTitle);
            }
        }

        private string searchHistoryNotFoundTitle;
        public string SearchHistoryNotFoundTitle
        {
            get => searchHistoryNotFoundTitle;
            set
            {
                searchHistoryNotFoundTitle = value;
                RaisePropertyChanged(() => SearchHistoryNotFoundTitle);
            }
        }

        private bool enableClearHistoryButton;
        public bool EnableClearHistoryButton
        {
            get => enableClearHistoryButton;
            set
            {
                enableClearHistoryButton = value;
                RaisePropertyChanged(() => EnableClearHistoryButton);
            }
        }

        /// <summary>
        /// The last place found by SearchLocation, or null when the lookup found nothing. It is
        /// assigned after ReloadData, so LoadData still sees the previous value.
        /// </summary>
        public GooglePlace SearchPlace
        {
            get => searchPlace;
            set
            {
                searchPlace = value;
                RaisePropertyChanged(() => SearchPlace);
            }
        }

        private GooglePlace searchPlace;

        public BaseLocationFinderViewModel(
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
           ISettingsService settingsService,
           IMapService mapService,
           IPermissionsService permissionsService,
           IGooglePlacesService googlePlacesService,
           ILocationSearchHistoryService locationSearchHistoryService)
           : base(
               websiteService,
               appConfigurationService,
               trackingService,
               clientService,
               deviceService,
               networkService,
               platformService,
               navigationService,
               cartLineService,
               localStorageService,
               settingsService)
        {
            this.mapService = mapService;
            this.permissionsService = permissionsService;
            this.googlePlacesService = googlePlacesService;
            this.locationSearchHistoryService = locationSearchHistoryService;
            // Starts at 0,0 with a null radius, so it is never null before the first search.
            this.searchRegion = new MapSearchRegion {Latitude = 0, Longitude = 0};
        }

        /// <summary>
        /// Order matters: the flags and localized titles are set before the first LoadData, which
        /// runs with showToast false, and history is loaded last.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);
            SearchThisAreaButtonEnable = false;
            EnableClearHistoryButton = false;
            ReloadLocalization();
            await LoadData().ConfigureAwait(false);
            await LoadSearchHistoryDataSource().ConfigureAwait(false);
        }

        /// <summary>
        /// Fills the history, clear-history, no-history and search-this-area titles from their
        /// localization keys, after the base texts.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();
            SearchHistoryTitle = LocalizationConstants.Keyword.SearchHistory.Localized();
            ClearHistoryButtonTitle = LocalizationConstants.Keyword.ClearHistory.Localized();
            SearchHistoryNotFoundTitle = LocalizationConstants.Keyword.SearchNoHistoryAvailable.Localized();
            SearchThisAreaButtonTitle = LocalizationConstants.Keyword.SearchThisArea.Localized();
            SearchHistoryTitle = LocalizationConstants.Keyword.SearchHistory.Localized();
            ClearHistoryButtonTitle = LocalizationConstants.Keyword.ClearHistory.Localized();
            SearchHistoryNotFoundTitle = LocalizationConstants.Keyword.SearchNoHistoryAvailable.Localized();
        }

        /// <summary>
        /// The next page reuses the same LoadData as a new search, without calling Reset or
        /// changing searchRegion.
        /// </summary>
        protected override async Task LoadMore()
        {
            await LoadData().ConfigureAwait(false);
        }

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        /// <summary>
        /// Multiplies by the meters-to-miles factor and rounds up. For example, 1000 m gives 0.62,
        /// which becomes 1, and 1610 m gives 1.0004, which becomes 2. A null input returns null and
        /// 0 returns 0.
        /// </summary>
        public int? ConvertMeterToMile(double? meters)
        {
            //Ceiling value when converting to integer from double
            if (meters != null)
            {
                return (int)Math.Ceiling(meters.Value * 0.000621371192);
            }
            return null;
        }

        /// <summary>
        /// Reset runs before searchRegion is replaced. showToast is true for a search-this-area
        /// search and false for a user-location search.
        /// </summary>
        private async Task SearchNewRegion(MapSearchRegion region, bool isUserLocation = false)
        {
            Reset();
            searchRegion = region;
            await LoadData(!isUserLocation).ConfigureAwait(false);
        }

        private async Task SearchThisArea()
        {
            await SearchNewRegion(userSelectRegion).ConfigureAwait(false);
        }

        /// <summary>
        /// Storing the region first means a later map report with the same coordinates and radius
        /// leaves the search-this-area button disabled.
        /// </summary>
        private async Task SearchWithUserLocation(MapSearchRegion region)
        {
            userSelectRegion = region;
            await SearchNewRegion(userSelectRegion, true).ConfigureAwait(false);
        }

        /// <summary>
        /// The button is enabled only when the new region is non-null and differs from the stored
        /// one. If the stored region is null, IsSameLocation returns the device's IsAndroid flag,
        /// so on Android the first report leaves the button disabled, while elsewhere it enables
        /// it. The region is stored even when it is null.
        /// </summary>
        private void UserChangeRegion(MapSearchRegion region)
        {
            SearchThisAreaButtonEnable = region != null && !region.IsSameLocation(userSelectRegion);
            userSelectRegion = region;
        }

        private async Task ShowUserLocation()
        {
            try
            {
                // Checks the when-in-use location permission and requests it if needed. Any status
                // other than Granted takes the denial path.
                var statusPermission = await permissionsService.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());
                if (statusPermission != PermissionStatus.Granted)
                {
                    IsUserLocationEnabled = false;
                    if (!IsUserLocationEnabled)
                    {
                        var appName = deviceService.ApplicationName;
                        var message = $"{LocalizationConstants.Keyword.TurnOnYourLocationSettingsFor.Localized()} {appName}";

                        // A result of 0 is the value treated here as the go-to-settings choice,
                        // which opens the device's location settings. Any other result just
                        // returns.
                        if (await platformService.DisplayAlertAsync(string.Empty, message, LocalizationConstants.Keyword.GoToSettings.Localized(), LocalizationConstants.Keyword.Cancel.Localized()).ConfigureAwait(false) == 0)
                        {
                            platformService.GoTo(AppGoToOptions.LocationSettings);
                        }
                    }
                    return;
                }
                IsUserLocationEnabled = true;
            }
            catch (OperationCanceledException exception)
            {
                Logger.LogErrorException($"OperationCanceledException while show current user location on Location Finder page", exception);
            }
        }

        /// <summary>
        /// Reset always runs first. A blank or whitespace query reloads around 0,0 and leaves
        /// history and SearchPlace untouched.
        /// </summary>
        public async Task SearchLocation(string searchQuery)
        {
            Reset();
            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                await ReloadData(0, 0).ConfigureAwait(false);
                return;
            }

            IsLoading = true;
            searchQuery = searchQuery.Trim();
            // The trimmed query is saved before the lookup, so it enters history even when no
            // place is found.
            await locationSearchHistoryService.PersistSearchQuery(searchQuery).ConfigureAwait(false);
            var result = await googlePlacesService.GetPlace(searchQuery).ConfigureAwait(false);
            IsLoading = false;
            if (result == null)
            {
                // On a miss, searchRegion is left as it was and no data is reloaded after the
                // Reset.
                NoSearchResultsFound = true;
                platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.LocationNotFoundMessage.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }
            else
            {
                await ReloadData(result.Latitude, result.Longitude).ConfigureAwait(false);
            }
            SearchPlace = result;
            // Reloading history here lets the query just saved show up in the list.
            await LoadSearchHistoryDataSource().ConfigureAwait(false);
        }

        /// <summary>
        /// Edits searchRegion in place, clears any radius from an earlier map region and restarts
        /// paging at page 1 before loading.
        /// </summary>
        private async Task ReloadData(double latitude, double longitude)
        {
            searchRegion.Latitude = latitude;
            searchRegion.Longitude = longitude;
            searchRegion.Radius = null;
            CurrentPage = 1;
            await LoadData().ConfigureAwait(false);
        }

        private async Task ClearSearchHistory()
        {
            await locationSearchHistoryService.ClearHistory().ConfigureAwait(false);
            // Reloading after clearing updates both the list and the clear button's enabled state.
            await LoadSearchHistoryDataSource().ConfigureAwait(false);
        }

        /// <summary>
        /// Selections that are not strings are ignored.
        /// </summary>
        private async Task SelectionSearchHistoryItem(object selectedItem)
        {
            if (selectedItem is string result)
            {
                await SearchLocation(result).ConfigureAwait(false);
            }
        }

        private async Task LoadSearchHistoryDataSource()
        {
            // 16 is assigned to the service's history count on every load, ahead of the query.
            locationSearchHistoryService.SearchQueryHistoryCount = 16;
            var content = await locationSearchHistoryService.LoadSearchQueryHistory().ConfigureAwait(false);
            if (content != null)
            {
                SearchHistoryItems = new MvxObservableCollection<object>(content);
            }

            // True when the loaded list has items, and false for an empty list.
            EnableClearHistoryButton = SearchHistoryItems?.Count != 0;
        }

        /// <summary>
        /// Does nothing here. Derived view models override it to fetch results for searchRegion.
        /// showToast is true only when coming from SearchThisArea.
        /// </summary>
        public virtual async Task LoadData(bool showToast = false)
        {
        }

        /// <summary>
        /// Does nothing here. It is called before every new region or text search so derived view
        /// models can clear their paged results.
        /// </summary>
        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// A map center plus an optional radius. A null radius is what ReloadData sets for point
    /// searches.
    /// </summary>
    public class MapSearchRegion
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Radius { get; set; }

        /// <summary>
        /// Compares latitude, longitude and radius exactly, so a null radius matches only another
        /// null radius. For example, (10, 20, null) vs (10, 20, null) is true, and (10, 20, 5) vs
        /// (10, 20, null) is false. For a null argument it resolves IDeviceService from the IoC
        /// container and returns IsAndroid.
        /// </summary>
        public bool IsSameLocation(MapSearchRegion region)
        {
            if (region == null)
            {
                return Mvx.IoCProvider.Resolve<IDeviceService>().IsAndroid;
            }

            return Latitude == region.Latitude && Longitude == region.Longitude && Radius == region.Radius;
        }
    }
}
