/*
 * Finds pickup warehouses near a coordinate, lists them five per page, and lets the user choose
 * one. When the user continues, the view model closes and returns the chosen warehouse. Prepare
 * stores the warehouse the caller already has, and each load tries to preselect it. Initialize
 * asks for location permission. If permission is refused, it loads around the session's pickup
 * warehouse. If permission is granted, it only raises ShouldGetCurrentLocation, and the load
 * starts once LatLng is written. A text search resolves a place through IGooglePlacesService and
 * reloads from page one around it. The shared latitude, longitude and currentPage fields drive
 * every LoadWarehouses call.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Results;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Constants = Jalnotec.Commerce.Core.Services.Constants;

    using Logger = Jalnotec.Commerce.Utils.Logger.Logger;
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;
    using MvvmCross.Navigation;
    using MvvmCross;
    using Xamarin.Essentials;

    #endregion

    /// <summary>
    /// Pages through Warehouse models, shows each one as a PickUpLocationViewModel row, and closes
    /// with a PickUpLocationFinderResult.
    /// </summary>
    public class PickUpLocationFinderViewModel : PagingViewModelBase<Warehouse, PickUpLocationViewModel, PickUpLocationFinderResult>
    {
        #region Constructors

        /// <summary>
        /// Hands the shared services to the base class and keeps the five it uses itself. It
        /// creates the appearing and load-more commands up front, then fills the localized texts.
        /// </summary>
        public PickUpLocationFinderViewModel(
            IPermissionsService permissionsService,
            IMapService mapService,
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IWarehouseService warehouseService,
            IGooglePlacesService googlePlacesService,
            ILocalStorageService localStorageService,
            ISessionService sessionService,
            ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.permissionsService = permissionsService;
            this.mapService = mapService;
            this.warehouseService = warehouseService;
            this.googlePlacesService = googlePlacesService;
            this.sessionService = sessionService;

            PickUpLocationAppearingCommand = this.CreateModelAppearingCommand();
            LoadMoreDataCommand = new MvxAsyncCommand(LoadMore);
            
            ReloadLocalization();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Each GetWarehouses request asks for at most five warehouses per page.
        /// </summary>
        private readonly int warehousesPageSize = 5;

        private readonly IMapService mapService;
        private readonly IPermissionsService permissionsService;

        private readonly IWarehouseService warehouseService;
        private readonly IGooglePlacesService googlePlacesService;

        /// <summary>
        /// Center of every warehouse search; LatLng, Initialize and SearchPickUpLocation write
        /// these before loading.
        /// </summary>
        private double latitude;
        private double longitude;

        private readonly ISessionService sessionService;

        /// <summary>
        /// Warehouse passed to Prepare; LoadWarehouses looks for a row with the same Id to
        /// preselect.
        /// </summary>
        private Warehouse selectedWarehouse;
        private string continueButtonTitle;
        private bool isContinueEnabled;
        private bool isUserLocationEnabled;
        private bool shouldShowUserLocation;
        private bool shouldGetCurrentLocation;
        private string searchBarPlaceholder;
        private PickUpLocationViewModel selectedPickUpLocation;

        private MvxAsyncCommand changePickUpLocationCommand;
        private MvxCommand<PickUpLocationViewModel> selectPickUpLocationCommand;
        private MvxAsyncCommand<string> searchPickUpLocationCommand;
        private MvxAsyncCommand showUserLocationCommand;

        private GooglePlace searchPlace;
        private string noSearchResultsFoundText;
        private MvxObservableCollection<PickUpLocationViewModel> pickUpLocationViewModels;

        #endregion

        #region Properties

        /// <summary>
        /// Write-only; Item1 is latitude and Item2 is longitude. It restarts at page one and starts
        /// a load without awaiting it, so the setter returns before the list changes.
        /// LoadWarehouses catches its own exceptions.
        /// </summary>
        public Tuple<double, double> LatLng
        {
            set
            {
                latitude = value.Item1;
                longitude = value.Item2;
                CurrentPage = 1;
                LoadWarehouses();
            }
        }

        public string ContinueButtonTitle
        {
            get { return continueButtonTitle; }
            set
            {
                continueButtonTitle = value;
                RaisePropertyChanged(() => ContinueButtonTitle);
            }
        }

        public bool IsContinueEnabled
        {
            get { return isContinueEnabled; }
            set
            {
                isContinueEnabled = value;
                RaisePropertyChanged(() => IsContinueEnabled);
            }
        }

        public bool IsUserLocationEnabled
        {
            get { return isUserLocationEnabled; }
            set
            {
                isUserLocationEnabled = value;
                RaisePropertyChanged(() => IsUserLocationEnabled);
            }
        }

        public bool ShouldShowUserLocation
        {
            get { return shouldShowUserLocation; }
            set
            {
                shouldShowUserLocation = value;
                RaisePropertyChanged(() => ShouldShowUserLocation);
            }
        }

        public bool ShouldGetCurrentLocation
        {
            get { return shouldGetCurrentLocation; }
            set
            {
                shouldGetCurrentLocation = value;
                RaisePropertyChanged(() => ShouldGetCurrentLocation);
            }
        }

        public string SearchBarPlaceholder
        {
            get { return searchBarPlaceholder; }
            set
            {
                searchBarPlaceholder = value;
                RaisePropertyChanged(() => SearchBarPlaceholder);
            }
        }

        /// <summary>
        /// Clears IsSelected on the previous row before flagging the new one, so at most one row is
        /// marked selected through this property.
        /// </summary>
        public PickUpLocationViewModel SelectedPickUpLocation
        {
            get { return selectedPickUpLocation; }
            set
            {
                if (selectedPickUpLocation != null)
                {
                    selectedPickUpLocation.IsSelected = false;
                }
                selectedPickUpLocation = value;
                if (selectedPickUpLocation != null)
                {
                    selectedPickUpLocation.IsSelected = true;
                }
                RaisePropertyChanged(() => SelectedPickUpLocation);
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command
        /// instance.
        /// </summary>
        public MvxAsyncCommand ChangePickUpLocationCommand
        {
            get
            {
                changePickUpLocationCommand = changePickUpLocationCommand ?? new MvxAsyncCommand(ChangePickUpLocation);
                return changePickUpLocationCommand;
            }
        }

        public MvxCommand<PickUpLocationViewModel> SelectPickUpLocationCommand
        {
            get
            {
                selectPickUpLocationCommand = selectPickUpLocationCommand ?? new MvxCommand<PickUpLocationViewModel>(SelectPickUpLocation);
                return selectPickUpLocationCommand;
            }
        }

        public MvxAsyncCommand<string> SearchPickUpLocationCommand
        {
            get
            {
                searchPickUpLocationCommand = searchPickUpLocationCommand ?? new MvxAsyncCommand<string>(SearchPickUpLocation);
                return searchPickUpLocationCommand;
            }
        }

        public MvxAsyncCommand ShowUserLocationCommand
        {
            get
            {
                showUserLocationCommand = showUserLocationCommand ?? new MvxAsyncCommand(ShowUserLocation);
                return showUserLocationCommand;
            }
        }

        public MvxAsyncCommand<PickUpLocationViewModel> PickUpLocationAppearingCommand { get; private set; }

        public GooglePlace SearchPlace
        {
            get { return searchPlace; }
            set
            {
                searchPlace = value;
                RaisePropertyChanged(() => SearchPlace);
            }
        }

        public string NoSearchResultsFoundText
        {
            get { return noSearchResultsFoundText; }
            set
            {
                noSearchResultsFoundText = value;
                RaisePropertyChanged(() => NoSearchResultsFoundText);
            }
        }


        public MvxAsyncCommand LoadMoreDataCommand { get; private set; }

        public MvxObservableCollection<PickUpLocationViewModel> PickUpLocationViewModels
        {
            get { return pickUpLocationViewModels; }
            set
            {
                pickUpLocationViewModels = value;
                RaisePropertyChanged(() => PickUpLocationViewModels);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing while a load is running or once the last page is reached. For example, with
        /// currentPage 2 and numberOfPages 3, page 3 is fetched; a later call at 3 does nothing.
        /// </summary>
        protected override async Task LoadMore()
        {
            if (!IsLoading && currentPage < numberOfPages)
            {
                currentPage++;
                await LoadWarehouses();
            }
        }

        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        /// <summary>
        /// Calls the parameterless base Prepare, then keeps the caller's warehouse for
        /// preselection.
        /// </summary>
        public override void Prepare(Warehouse parameter)
        {
            base.Prepare();
            this.selectedWarehouse = parameter;
        }

        /// <summary>
        /// Continue starts disabled and is enabled only when a row gets selected.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();
            IsContinueEnabled = false;

            if (await permissionsService.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) != Xamarin.Essentials.PermissionStatus.Granted)
            {
                IsUserLocationEnabled = false;

                // If the session has no pickup warehouse, nothing loads and the list stays empty
                // until a search or LatLng supplies a point.
                var cartWarehouse = sessionService.CurrentSession?.PickUpWarehouse;
                if (cartWarehouse != null)
                {
                    latitude = cartWarehouse.Latitude;
                    longitude = cartWarehouse.Longitude;
                    await LoadWarehouses();
                }
            }
            else
            {
                // No load happens here; loading waits until a coordinate arrives through LatLng.
                IsUserLocationEnabled = true;
                ShouldGetCurrentLocation = true;
            }
        }

        /// <summary>
        /// Fetches one page around the current coordinate and either replaces the list (page one)
        /// or appends to it. It then restores the selection. On any failure it shows the data error
        /// popup, and the finally block clears the spinners on every path, including the early
        /// returns.
        /// </summary>
        protected async Task LoadWarehouses()
        {
            try
            {
                IsLoading = true;

                if (deviceService.IsAndroid)
                {
                    // On Android only, waits half a second before each request.
                    await Task.Delay(500);
                }

                //Fetching additional records beyond the initial load
                if (this.currentPage > 1)
                {
                    this.ShowBottomLoadingSpinner = true;
                }

                GetWarehouseCollectionResult result = await warehouseService.GetWarehouses(latitude, longitude, currentPage, warehousesPageSize);
                // A null result or a null Warehouses list counts as an error. An empty list counts
                // as success and shows no rows.
                if (result?.Warehouses != null)
                {
                    var pickupLocationViewModels =
                        result.Warehouses.Select(o => PickUpLocationAddressHelper.CreatePickUpLocationViewModel(
                            platformService,
                            mapService,
                            o,
                            false,
                            true)).ToList();

                    // Feeds the base class's ModelList and paging state. SelectPickUpLocation
                    // later reorders ModelList, not PickUpLocationViewModels.
                    UpdateModelList(pickupLocationViewModels, result.Pagination);
                    if (this.currentPage == 1)
                    {
                        this.PickUpLocationViewModels = new MvxObservableCollection<PickUpLocationViewModel>(pickupLocationViewModels);
                    }
                    else
                    {
                        // Copies the current rows, appends the new page, then assigns the result,
                        // so the view gets one property change for the combined list.
                        var temp = new MvxObservableCollection<PickUpLocationViewModel>(this.pickUpLocationViewModels);
                        temp.AddRange(pickupLocationViewModels);
                        this.PickUpLocationViewModels = temp;
                    }

                    // If no warehouse was prepared, or the prepared one is not on the loaded
                    // pages, Continue is disabled. Later pages keep a row that is already chosen.
                    if (selectedWarehouse != null && (this.currentPage == 1 || !IsContinueEnabled))
                    {
                        var cartWarehouse = ModelList.FirstOrDefault(o => o.Warehouse.Id == selectedWarehouse.Id);
                        SelectPickUpLocation(cartWarehouse);
                    }
                    else if (this.currentPage == 1)
                    {
                        SelectPickUpLocation(null);
                    }
                    return;
                }
                DisplayDataErrorPopup();
                return;
            }
            catch (Exception ex)
            {
                // Reports the exception to tracking before showing the same popup used for a
                // missing result.
                trackingService.TrackException(ex);
                DisplayDataErrorPopup();
            }
            finally
            {
                ClearLoadingSpinners();
            }
        }

        private async Task ChangePickUpLocation()
        {
            // Needs a selected row. Continue is enabled only after SelectPickUpLocation has set
            // one.
            await navigationService.Close<PickUpLocationFinderResult>(this, new PickUpLocationFinderResult { Warehouse = this.SelectedPickUpLocation.Warehouse });
        }

        /// <summary>
        /// Null only disables Continue and leaves the current selection flag unchanged. Passing the
        /// already-selected instance does nothing. Otherwise it finds the row with the same
        /// warehouse Id in ModelList and moves it to the front. For example, [A, B, C] with C
        /// chosen becomes [C, A, B]. First throws if no row with that Id is in ModelList.
        /// </summary>
        public void SelectPickUpLocation(PickUpLocationViewModel pickUpLocation)
        {
            if (pickUpLocation == null)
            {
                IsContinueEnabled = false;
                return;
            }
            if (pickUpLocation == SelectedPickUpLocation)
            {
                return;
            }

            List<PickUpLocationViewModel> pickUpLocations = new List<PickUpLocationViewModel>(ModelList);
            // The selected row is the ModelList entry with the matching Id, which may be a
            // different instance from the argument.
            PickUpLocationViewModel selectedPickUpLocation = pickUpLocations.Where(o => o.Warehouse.Id.Equals(pickUpLocation.Warehouse.Id)).ToList().First();
            pickUpLocations.Remove(selectedPickUpLocation);
            pickUpLocations.Insert(0, selectedPickUpLocation);
            ModelList = new MvxObservableCollection<PickUpLocationViewModel>(pickUpLocations);

            SelectedPickUpLocation = selectedPickUpLocation;
            IsContinueEnabled = true;
        }
        #region UI Actions

        public async Task SearchPickUpLocation(string searchQuery)
        {
            // Blank or whitespace-only text, after trimming, reloads around the session's pickup
            // warehouse instead of searching.
            searchQuery = searchQuery?.Trim();

            if (string.IsNullOrWhiteSpace(searchQuery))
            {
                var cart = await sessionService.GetCurrentSession();
                var cartWarehouse = cart?.PickUpWarehouse;
                if (cartWarehouse != null)
                {
                    CurrentPage = 1;
                    latitude = cartWarehouse.Latitude;
                    longitude = cartWarehouse.Longitude;
                    await LoadWarehouses();
                }
                // Returns before SearchPlace is set, so a blank search leaves the previous place
                // in place.
                return;
            }

            GooglePlace result = await googlePlacesService.GetPlace(searchQuery);

            if (result == null)
            {
                // When no place is found, the alert is shown and the current list and coordinates
                // stay as they were.
                platformService.DisplayNoResultAlert(string.Empty, Constants.LocalizationConstants.Keyword.LocationNotFoundMessage.Localized(), Constants.LocalizationConstants.Keyword.OK.Localized());
            }
            else
            {
                CurrentPage = 1;
                latitude = result.Latitude;
                longitude = result.Longitude;
                await LoadWarehouses();
            }

            // Assigned even when the lookup returned null, which clears any earlier place.
            SearchPlace = result;
        }

        /// <summary>
        /// Checks permission again. If it is refused, the user is offered a shortcut to the
        /// device's location settings. If it is granted, only IsUserLocationEnabled is set; no
        /// warehouses are reloaded here. Only OperationCanceledException is caught and logged;
        /// other exceptions reach the caller.
        /// </summary>
        public async Task ShowUserLocation()
        {
            try
            {
                if (await permissionsService.CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    IsUserLocationEnabled = false;
                    if (!IsUserLocationEnabled)
                    {
                        string messageText = Constants.LocalizationConstants.Keyword.TurnOnYourLocationSettingsFor.Localized() + " " + deviceService.ApplicationName;

                        // ConfigureAwait(false) lets the code after the alert continue on a thread
                        // other than the caller's.
                        AlertAction result = await platformService.DisplayAlertAsync(string.Empty, messageText, Constants.LocalizationConstants.Keyword.GoToSettings.Localized(), Constants.LocalizationConstants.Keyword.Cancel.Localized()).ConfigureAwait(false);
                        if (result == AlertAction.Ok)
                        {
                            platformService.GoTo(AppGoToOptions.LocationSettings);
                        }
                    }
                }
                else
                {
                    IsUserLocationEnabled = true;
                }
            }
            catch (OperationCanceledException e)
            {
                Logger.LogErrorException("OperationCanceledException while show current user location", e);
            }
        }

        #endregion

        /// <summary>
        /// Sets the three screen texts from localization keys; the constructor calls it once.
        /// </summary>
        protected override void ReloadLocalization()
        {
            NoSearchResultsFoundText = Constants.LocalizationConstants.Keyword.NoResultFoundMessage.Localized();
            SearchBarPlaceholder = Constants.LocalizationConstants.Keyword.SearchPickUpLocation.Localized();
            ContinueButtonTitle = Constants.LocalizationConstants.Keyword.SelectPickUpLocation.Localized();
        }

        #endregion

    }
}
