/*
 * Lists VMI locations for the user to pick one. Pages come from the VMI locations service, and
 * when a search region with coordinates is set, only locations whose geocoded customer address
 * lies within the region's radius are kept. Initialize records the current VMI location and asks
 * for location permission. LoadData fetches a page, wraps each location in a
 * CurrentLocationWidgetViewModel, geocodes and filters the rows, adds them to LocationViewModels
 * and reselects the recorded location. SelectLocation moves the picked row to the front of
 * ModelList and enables Continue, and ChangeLocation closes the page with that location as its
 * result.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public class VmiLocationFinderViewModel : BaseLocationFinderViewModel<VmiLocationModel, CurrentLocationWidgetViewModel, VmiLocationFinderResult>
    {
        private readonly IGeoLocationService geoLocationService;
        private readonly IVmiLocationsService vmiLocationsService;
        private readonly ILocatorService locatorService;
        private readonly IVmiService vmiService;
        /// <summary>
        /// LoadData cancels any earlier source before creating a new one, Reset cancels it, and
        /// LoadData's finally block sets it back to null.
        /// </summary>
        private CancellationTokenSource cancellationToken;
        private MvxObservableCollection<CurrentLocationWidgetViewModel> locationViewModels;
        /// <summary>
        /// The VMI location that was current when the page opened, read from the VMI service in
        /// Initialize. After every successful load, LoadData looks it up by Id in ModelList and
        /// selects it.
        /// </summary>
        private VmiLocationModel selectedCurrentLocation;
        private CurrentLocationWidgetViewModel selectedLocation;
        private string continueButtonTitle;
        private bool isContinueEnabled;

        private MvxCommand<CurrentLocationWidgetViewModel> selectLocationCommand;

        private MvxAsyncCommand changeLocationCommand;

        public MvxObservableCollection<CurrentLocationWidgetViewModel> LocationViewModels
        {
            get => locationViewModels;
            set
            {
                locationViewModels = value;
                RaisePropertyChanged(() => LocationViewModels);
            }
        }
        public MvxAsyncCommand<CurrentLocationWidgetViewModel> LocationAppearingCommand { get; private set; }
        public CurrentLocationWidgetViewModel SelectedLocation
        {
            get => selectedLocation;
            set
            {
                // The previous row loses its flag before the new one gets it, so while changes go
                // through this setter at most one row shows as selected.
                if (selectedLocation != null)
                {
                    selectedLocation.IsSelected = false;
                }

                selectedLocation = value;

                if (selectedLocation != null)
                {
                    selectedLocation.IsSelected = true;
                }

                RaisePropertyChanged(() => SelectedLocation);
            }
        }

        public string ContinueButtonTitle
        {
            get => continueButtonTitle;
            set
            {
                continueButtonTitle = value;
                RaisePropertyChanged(() => ContinueButtonTitle);
            }
        }

        public bool IsContinueEnabled
        {
            get => isContinueEnabled;
            set
            {
                isContinueEnabled = value;
                RaisePropertyChanged(() => IsContinueEnabled);
            }
        }
        /// <summary>
        /// Commands are created on first access and cached in their fields, so bindings keep
        /// getting the same instance.
        /// </summary>
        public MvxCommand<CurrentLocationWidgetViewModel> SelectLocationCommand => selectLocationCommand = selectLocationCommand ?? new MvxCommand<CurrentLocationWidgetViewModel>(this.SelectLocation);
        public MvxAsyncCommand ChangeLocationCommand => changeLocationCommand = changeLocationCommand ?? new MvxAsyncCommand(ChangeLocation);

        public VmiLocationFinderViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPermissionsService permissionsService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IMapService mapService, IGeoLocationService geoLocationService, IGooglePlacesService googlePlacesService, ILocalStorageService localStorageService, ISettingsService settingsService, ILocationSearchHistoryService locationSearchHistoryService, IVmiLocationsService vmiLocationsService, ILocatorService locatorService, IVmiService vmiService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService, mapService, permissionsService, googlePlacesService, locationSearchHistoryService)
        {
            this.geoLocationService = geoLocationService;
            this.vmiLocationsService = vmiLocationsService;
            this.locatorService = locatorService;
            this.vmiService = vmiService;

            // Built once here by the base class helper and exposed for binding.
            LocationAppearingCommand = CreateModelAppearingCommand();
        }

        public override async Task Initialize()
        {
            // Captured before base initialization so LoadData can preselect the location that was
            // current when the page opened.
            selectedCurrentLocation = vmiService.CurrentVmiLocation;

            await base.Initialize();
            // Continue starts disabled; only SelectLocation with a non-null row turns it on.
            IsContinueEnabled = false;
            try
            {
                var status = await permissionsService.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse());

                if (status == PermissionStatus.Granted)
                {
                    IsUserLocationEnabled = true;
                }
                else
                {
                    IsUserLocationEnabled = false;
                    if (!IsUserLocationEnabled)
                    {
                        var message = LocalizationConstants.Keyword.TurnOnYourLocationSettingsFor.Localized() + " " + deviceService.ApplicationName;
                        var buttonClicked = await platformService.DisplayAlertAsync(string.Empty, message, LocalizationConstants.Keyword.GoToSettings.Localized(), LocalizationConstants.Keyword.Cancel.Localized()).ConfigureAwait(false);
                        // A result of 0 opens the device location settings and ends
                        // initialization. Any other result leaves the page open with user location
                        // disabled, which makes IsCloseToLocation reject every row.
                        if (buttonClicked == 0)
                        {
                            platformService.GoTo(AppGoToOptions.LocationSettings);
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                Logger.LogErrorException("OperationCanceledException while show current user location on Location Finder page", e);
            }
        }

        /// <summary>
        /// Runs as async void, so the two site-message requests complete after the method has
        /// returned. Each request passes a message name together with its default text constant.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            ContinueButtonTitle = LocalizationConstants.Keyword.SelectLocation.Localized();
            var message = await websiteService.GetSiteMessage(SiteMessageConstants.NameDealerLocatorNoResultsMessage, SiteMessageConstants.DefaultDealerLocatorNoResultsMessage).ConfigureAwait(false);
            NoSearchResultsFoundText = message;

            message = await websiteService.GetSiteMessage(SiteMessageConstants.NameDealerLocatorLocationSearchLabel, SiteMessageConstants.DefaultDealerLocatorLocationSearchLabel).ConfigureAwait(false);
            SearchBarPlaceholder = message;
        }

        public override async Task LoadData(bool showToast = false)
        {
            // Overlapping loads are skipped while either spinner is showing. Nothing loads until a
            // search region exists, because filtering reads its coordinates and radius.
            if (IsLoading || ShowBottomLoadingSpinner || searchRegion == null)
            {
                return;
            }

            cancellationToken?.Cancel();
            cancellationToken = new CancellationTokenSource();

            try
            {
                if (deviceService.IsAndroid)
                {
                    // On Android the load waits 500 ms before any spinner is shown.
                    await Task.Delay(500).ConfigureAwait(false);
                }

                // Pages after the first show the bottom spinner instead of the full-page loading
                // state.
                if (currentPage > 1)
                {
                    ShowBottomLoadingSpinner = true;
                }
                else
                {
                    IsLoading = true;
                }
                // The request asks for the current page with 16 items. The
                // customer is expanded because coordinates are looked up from the customer
                // address.
                VmiLocationQueryParameters parameters = new VmiLocationQueryParameters
                {
                    PageSize = DefaultPageSize,
                    Page = currentPage,
                    Expand = new List<string>() { "customer" }
                };

                var response = await vmiLocationsService.GetVmiLocations(parameters);
                if (response != null && response.VmiLocations != null)
                {
                    // Each returned location becomes a new widget view model. Its action and
                    // change-location link are turned off because these rows are only for picking.
                    var locationWidgetViewModels = response.VmiLocations.Select(x =>
                    {
                        var viewModel = locatorService.Construct<CurrentLocationWidgetViewModel>();
                        viewModel.VmiLocation = x;
                        viewModel.HasAction = false;
                        viewModel.ShowChangeLocation = false;
                        return viewModel;
                    }).ToList();

                    // Addresses are geocoded one at a time, each await finishing before the next
                    // starts, so load time grows with the number of rows on the page.
                    foreach (var item in locationWidgetViewModels)
                    {
                        item.LatLong = await vmiLocationsService.GetPlaceFromAddresss(item.VmiLocation.Customer);
                    }
                    // The filter applies only when both search coordinates are non-zero. A region
                    // at latitude 0 or longitude 0 keeps every row, including rows whose geocoding
                    // returned null; otherwise those rows are dropped.
                    if ((!searchRegion.Latitude.Equals(0)) && (!searchRegion.Longitude.Equals(0)))
                    {
                        locationWidgetViewModels = locationWidgetViewModels.Where(x => x.LatLong != null && IsCloseToLocation(x.LatLong.Latitude, x.LatLong.Longitude)).ToList();
                    }
                    // Paging state is updated from the filtered rows and the server pagination, so
                    // a page can add fewer rows than DefaultPageSize.
                    UpdateModelList(locationWidgetViewModels, response.Pagination);
                    // Page 1 replaces the list. Later pages copy the existing rows into a new
                    // collection, append the new ones and assign the result, so the
                    // LocationViewModels setter raises its change notification.
                    if (currentPage == 1)
                    {
                        LocationViewModels = new MvxObservableCollection<CurrentLocationWidgetViewModel>(locationWidgetViewModels);
                    }
                    else
                    {
                        var list = new MvxObservableCollection<CurrentLocationWidgetViewModel>(locationViewModels);
                        list.AddRange(new MvxObservableCollection<CurrentLocationWidgetViewModel>(locationWidgetViewModels));
                        LocationViewModels = list;
                    }

                    if (selectedCurrentLocation != null)
                    {
                        // If the recorded location is not in ModelList, FirstOrDefault gives null
                        // and SelectLocation only disables Continue.
                        CurrentLocationWidgetViewModel selectedCurrentLocationViewModel = ModelList.FirstOrDefault(o => o.VmiLocation.Id == selectedCurrentLocation.Id);
                        SelectLocation(selectedCurrentLocationViewModel);
                    }
                    else
                    {
                        SelectLocation(null);
                    }
                }
                else
                {
                    // A null response or a null location list is treated like a failed request.
                    DisplayDataErrorPopup();
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                trackingService.TrackException(ex);
                DisplayDataErrorPopup();
            }
            finally
            {
                // Runs after success, error or cancellation: the search-this-area button is turned
                // off, the token source is dropped and both spinners are cleared.
                SearchThisAreaButtonEnable = false;
                cancellationToken = null;
                ClearLoadingSpinners();
            }
        }
        /// <summary>
        /// Returns false whenever user location is disabled. Otherwise it asks the geo service for
        /// the distance between the point and the region centre and accepts the point only when
        /// that distance is strictly less than the radius.
        /// </summary>
        private bool IsCloseToLocation(double latitude, double longitude)
        {
            if (!IsUserLocationEnabled)
            {
                return false;
            }

            var baseLocation = new Location
            {
                Latitude = latitude,
                Longitude = longitude,
            };

            var searchLocation = new Location
            {
                Latitude = searchRegion.Latitude,
                Longitude = searchRegion.Longitude,
            };

            var result = geoLocationService.GetDistanceBetweenPoints(baseLocation, searchLocation);
            return result < searchRegion.Radius;
        }
        /// <summary>
        /// Cancels any running load, returns to page 1 and replaces both collections with empty
        /// ones. SelectedLocation is left unchanged.
        /// </summary>
        public override void Reset()
        {
            cancellationToken?.Cancel();
            CurrentPage = 1;
            ClearLoadingSpinners();
            LocationViewModels = new MvxObservableCollection<CurrentLocationWidgetViewModel>();
            ModelList = new MvxObservableCollection<CurrentLocationWidgetViewModel>();
        }

        private async Task ChangeLocation()
        {
            // Returns the selected location to the caller as the finder result. Continue is only
            // enabled after SelectedLocation has been set.
            await navigationService.Close(this, new VmiLocationFinderResult { VmiLocation = SelectedLocation.VmiLocation });
        }

        public void SelectLocation(CurrentLocationWidgetViewModel location)
        {
            if (location == null)
            {
                // A null row, for example when the recorded location was not found after a load,
                // leaves the selection as it is but disables Continue.
                IsContinueEnabled = false;
                return;
            }

            // Choosing the row that is already selected does nothing, so ModelList is not rebuilt.
            if (location == SelectedLocation) return;

            var list = new List<CurrentLocationWidgetViewModel>(ModelList);
            // The row is matched by VMI location Id, and First throws if nothing matches, so the
            // location must share an Id with a row in ModelList. Example: ModelList A, B, C with C
            // selected becomes C, A, B.
            var loc = list.Where(o => o.VmiLocation.Id.Equals(location.VmiLocation.Id)).ToList().First();
            list.Remove(loc);
            list.Insert(0, loc);
            ModelList = new MvxObservableCollection<CurrentLocationWidgetViewModel>(list);
            
            // The instance found in ModelList becomes SelectedLocation. It may be a different
            // object from the argument when only the Id matched.
            SelectedLocation = loc;
            IsContinueEnabled = true;
        }
    }
}
