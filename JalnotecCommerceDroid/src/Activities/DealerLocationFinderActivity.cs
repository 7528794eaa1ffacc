/*
 * Drives a dealer search screen that pairs a Google map with a list of dealers and a search box
 * that has a history panel. OnCreate wires the views and MvvmCross bindings. When the view model
 * publishes a new dealer collection, its setter clears the markers and requests the map, and
 * OnMapReady then places one marker per dealer and fits the camera to them. Camera moves report
 * the visible center and radius to the view model, and showing the user's location also starts an
 * area search. The map field is assigned only in OnMapReady, so methods that use it depend on that
 * callback having run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Akavache;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Google.Maps.Android;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Dealers;
using Jalnotec.Commerce.Droid.Adapters;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.ViewModels;
using static Android.OS.Handler;

namespace Jalnotec.Commerce.Droid.Activities
{
    [Activity(
        Label = "DealerLocationFinderActivity",
        MainLauncher = false, 
        Theme = "@style/AppTheme", 
        WindowSoftInputMode = SoftInput.AdjustResize,
        NoHistory = true,
        LaunchMode = LaunchMode.SingleTop)]
    public class DealerLocationFinderActivity : BaseActivity<DealerLocationFinderViewModel>, GoogleMap.IOnMarkerClickListener, IOnMapReadyCallback, GoogleMap.IOnCameraIdleListener
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.DealerLocationFinderActivity);

            searchView = FindViewById<SearchView>(Resource.Id.dealerSearchBox);
            searchView.QueryTextSubmit += SearchViewOnQueryTextSubmit;
            searchView.QueryTextFocusChange += SearchViewQueryTextFocusChange;
            ListView = FindViewById<MvxListView>(Resource.Id.dealerLocationFinderListView);
            
            var backButton = FindViewById<ImageButton>(Resource.Id.dealer_finder_back_btn);
            backButton.Click += BackButtonHandle;
            
            SearchThisAreaButton = FindViewById<Button>(Resource.Id.dealer_finder_search_in_area);
            
            searchHistoryContainer = FindViewById(Resource.Id.historyContainer);
            var historyListView = FindViewById<MvxListView>(Resource.Id.historyListView);
            // The history adapter is also the list's click listener, and its click command hands
            // the chosen item to SelectionSearchHistoryItem.
            var adapter = new LocationSearchHistorySectionListAdapter(BaseContext, (IMvxAndroidBindingContext) BindingContext)
            {
                OnItemClickCommand = new MvxAsyncCommand<object>(SelectionSearchHistoryItem)
            };
            historyListView.OnItemClickListener = adapter;
            historyListView.Adapter = adapter;

            // Each binding targets a setter-only property on this activity, so view-model changes
            // arrive as calls to those setters rather than as state that can be read back.
            var bindingSet = this.CreateBindingSet<DealerLocationFinderActivity, DealerLocationFinderViewModel>();

            bindingSet.Bind(this)
                .For(nameof(DealerLocationViewModels))
                .To(vm => vm.DealerLocationViewModels);

            bindingSet.Bind(this)
                .For(nameof(this.ShouldShowUserLocation))
                .To(vm => vm.ShouldShowUserLocation);
            
            bindingSet.Bind(this)
                .For(nameof(this.IsUserLocationEnabled))
                .To(vm => vm.IsUserLocationEnabled);
            
            bindingSet.Bind(this)
                .For(nameof(this.SearchBarPlaceholder))
                .To(vm => vm.SearchBarPlaceholder);
            
            bindingSet.Bind(this)
                .For(x => x.SearchLocationCommand)
                .To(vm => vm.SearchLocationCommand);
            
            bindingSet.Bind(adapter)
                .For(o => o.ItemsSource)
                .To(vm => vm.SearchHistoryItems);
            bindingSet.Apply();

            // The dealer list uses the nested adapter below, which renders each dealer's opening
            // hours and the toggle for them.
            var adapterView = new DealerLocationAdapter(this, (IMvxAndroidBindingContext) BindingContext);
            ListView.Adapter = adapterView;
            // add an on scroll state changed listener
            ListView.ScrollStateChanged += async (o, args) => await ListViewOnScrollStateChanged(o, args);
        }
        
        /// <summary>
        /// Uses the last visible position as an index into ModelList. For example, with 10 models
        /// and rows 0 to 4 on screen, ModelList[4] is passed to DealerLocationAppearingCommand. A
        /// position of -1 (no valid row) or one beyond the model count is skipped.
        /// </summary>
        private async Task ListViewOnScrollStateChanged(object sender,  AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
        {
            if (!(sender is MvxListView mvxListView)) return;
            // we want to execute once we can't see anymore items
            // we need to check that the items loaded exist (possibly lazy loading or something else)
            if (mvxListView.Adapter == null) return;
            if (ViewModel?.ModelList == null) return;
            
            var lastVisiblePosition = ListView.LastVisiblePosition;
            if (0 <= lastVisiblePosition && lastVisiblePosition < ViewModel.ModelList.Count)
                await ViewModel.DealerLocationAppearingCommand.ExecuteAsync(ViewModel.ModelList[lastVisiblePosition]);
        }

        /// <summary>
        /// The history panel is visible only while the search box has focus, and OnBackPressed
        /// reads that visibility to decide what a back press does.
        /// </summary>
        private void SearchViewQueryTextFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            searchHistoryContainer.Visibility = e.HasFocus ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Hides the keyboard, then runs the bound command with the current query text. The command
        /// is null until the binding has been applied.
        /// </summary>
        private void SearchViewOnQueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs queryTextSubmitEventArgs)
        {
            DismissKeyboard();
            SearchLocationCommand?.Execute(searchView.Query);
        }

        private void BackButtonHandle(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        /// <summary>
        /// With the history panel open, a back press clears the query without submitting it and
        /// drops focus, which hides the panel through the focus listener. Only a later back press
        /// runs CancelCommand.
        /// </summary>
        public override void OnBackPressed()
        {
            if (searchHistoryContainer.Visibility == ViewStates.Visible)
            {
                //reset a query
                searchView.SetQuery(string.Empty, false);
                searchView.ClearFocus();
            }
            else
            {
                ViewModel?.CancelCommand.Execute();
            }
        }
        
        /// <summary>
        /// Does nothing when there is no cached fix. Otherwise it animates to zoom 17 over 500 ms
        /// and waits the same 500 ms before reading the visible radius, so the radius reflects the
        /// new camera. The region is then sent to UserChangeRegionCommand before
        /// SearchThisAreaCommand runs.
        /// </summary>
        private async Task ShowUserLocation()
        {
            var currentLocation = await GetCurrentUserLocation();
            if (currentLocation == null)
            {
                return;
            }

            ShowLocation(currentLocation, 17f);
            await Task.Delay(500);
            //search dealers after change location
            var region = new MapSearchRegion
            {
                Latitude = currentLocation.Latitude,
                Longitude = currentLocation.Longitude,
                Radius = GetMapVisibleRadius()
            };
            ViewModel?.UserChangeRegionCommand?.Execute(region);
            ViewModel?.SearchThisAreaCommand?.Execute();
        }

        /// <summary>
        /// Null when the fused provider has no cached fix.
        /// </summary>
        private async Task<LatLng> GetCurrentUserLocation()
        {
            // Asks only for the last known location and does not request a fresh fix.
            var location = await LocationServices.GetFusedLocationProviderClient(this).GetLastLocationAsync();
            if (location == null)
            {
                return null;
            }

            var latitude = location.Latitude;
            var longitude = location.Longitude;
            var userLocation = new LatLng(latitude, longitude);
            return userLocation;
        }

        /// <summary>
        /// Animates over 500 ms with no completion callback, so callers that need the final camera
        /// have to wait themselves.
        /// </summary>
        private void ShowLocation(LatLng location, float zoom)
        {
            var cameraPosition = new CameraPosition.Builder()
                .Target(location)
                .Zoom(zoom)
                .Build();

            googleMap.AnimateCamera(
                CameraUpdateFactory.NewCameraPosition(cameraPosition),
                500,
                null);
        }
        /// <summary>
        /// Finds the marker whose tag holds the given view model (compared with ==), opens its info
        /// window and centers on it at zoom 17. It returns quietly on a null argument, an empty
        /// marker list, or no match.
        /// </summary>
        private void SelectDealerLocation(DealerLocationViewModel dealerLocationViewModel)
        {
            if (dealerLocationViewModel == null || markers.Count == 0) return;
            // The cast relies on every entry in markers carrying a LocationMarkerTag, as
            // OnMapReady sets on each marker it adds.
            var selectedMarkers = markers.Where(o => ((LocationMarkerTag) o.Tag).DealerLocationViewModel == dealerLocationViewModel);
            if(selectedMarkers.Count() <= 0) return;
            var marker = selectedMarkers.First();
            if (marker == null) return;
            marker.ShowInfoWindow();
            ShowLocation(marker.Position, 17f);
        }
        
        /// <summary>
        /// Detaches the submit handler before base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            searchView.QueryTextSubmit -= SearchViewOnQueryTextSubmit;
            ListView.ScrollStateChanged -= async (o, args) => await ListViewOnScrollStateChanged(o, args);
            base.OnDestroy();
        }

        public MvxAsyncCommand ShowUserLocationCommand { get; set; }
        public MvxAsyncCommand SearchThisAreaCommand { get; set; }
        /// <summary>
        /// Bound from the view model and run with the query text when the user submits a search.
        /// </summary>
        public MvxAsyncCommand<string> SearchLocationCommand { get; set; }

        /// <summary>
        /// The hint is applied only when both the value and the search view are non-null.
        /// </summary>
        public string SearchBarPlaceholder
        {
            set
            {
                if(value != null && searchView != null)
                    searchView.SetQueryHint(value);
            }
        }

        /// <summary>
        /// Stores the collection, drops the old markers and requests the map, and OnMapReady then
        /// rebuilds the markers from the stored collection. The search-this-area button is disabled
        /// 250 ms later.
        /// </summary>
        public MvxObservableCollection<DealerLocationViewModel> DealerLocationViewModels
        {
            set
            {
                dealerLocationViewModels = value;
                // Until OnMapReady adds new markers, SelectDealerLocation finds nothing to select.
                markers.Clear();
                //Fragment must be loaded before assigning a dealers location or may be missed locations
                ((SupportMapFragment)SupportFragmentManager.FindFragmentById(Resource.Id.map)).GetMapAsync(this);
                
                // disable the button after a brief pause
                new Handler().PostDelayed(() =>
                {
                    SearchThisAreaButton.Enabled = false;
                }, 250);
            }
        }

        /// <summary>
        /// Keeps the selection so OnMapReady can apply it again after rebuilding the markers, and
        /// selects it now if markers already exist.
        /// </summary>
        public DealerLocationViewModel DealerLocationViewModel
        {
            set
            {
                dealerLocationViewModel = value;
                SelectDealerLocation(value);
            }
        }

        /// <summary>
        /// A null place clears the search text. Otherwise the place name is shown without
        /// submitting it, and the camera moves to the place at zoom 12, wider than the zoom 17 used
        /// for dealers and the user.
        /// </summary>
        public GooglePlace SearchPlace
        {
            set
            {
                if (value == null)
                {
                    searchView.SetQuery(string.Empty, false);
                    return;
                }
                
                searchView.SetQuery(value.FormattedName, false);
                var location = new LatLng(value.Latitude, value.Longitude);
                ShowLocation(location, 12f);
            }
        }

        /// <summary>
        /// Only true starts anything, and ShowUserLocation is started without being awaited.
        /// </summary>
        public bool ShouldShowUserLocation
        {
            set
            {
                if(value)
                    ShowUserLocation();
            }
        }

        /// <summary>
        /// The value is stored so that OnMapReady can apply it when the map is not ready yet.
        /// </summary>
        public bool IsUserLocationEnabled
        {
            set
            {
                isUserLocationEnabled = value;
                if(googleMap != null)
                    googleMap.MyLocationEnabled = value;
            }
        }

        /// <summary>
        /// Returning true for dealer markers consumes the click, so the map's default marker
        /// handling does not run. The info window is opened here instead.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            if (marker == null)
            {
                throw new ArgumentNullException("marker object cannot be null.");
            }

            if (marker.Tag is LocationMarkerTag)
            {
                marker.ShowInfoWindow();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts each call by clearing the map and the marker list, so markers are rebuilt from
        /// the current dealer collection every time the map is requested.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            this.googleMap = googleMap ?? throw new ArgumentNullException("googleMap object cannot be null.");
            this.googleMap.Clear();
            markers.Clear();
            
            // With no dealers, the map stays empty and this call registers no camera-idle
            // listener.
            if (dealerLocationViewModels == null || dealerLocationViewModels.Count < 1)
            {
                return;
            }

            if (markers.Count >= 1)
            {
                this.googleMap.SetOnCameraIdleListener(this);
                return;
            }
            
            // Hides the built-in my-location button and shows the location dot according to the
            // stored flag.
            this.googleMap.UiSettings.MyLocationButtonEnabled = false;
            this.googleMap.MyLocationEnabled = isUserLocationEnabled;
            markers.Clear();
            // The bounds builder collects every marker position so the camera can frame them all.
            var builder = new LatLngBounds.Builder();
            foreach (var dealerLocationViewModel in dealerLocationViewModels)
            {
                var markerOptions = new MarkerOptions();
                markerOptions.SetPosition(new LatLng(dealerLocationViewModel.Dealer.Latitude, dealerLocationViewModel.Dealer.Longitude));
                markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.location_icon));
                var marker = this.googleMap.AddMarker(markerOptions);
                marker.Tag = new LocationMarkerTag {DealerLocationViewModel = dealerLocationViewModel};
                markers.Add(marker);
                builder.Include(markerOptions.Position);
            }

            // Padding comes from the bottom edge of the bottom sheet in pixels, and the top
            // padding is doubled. For example, a bottom edge of 300 gives padding of left 300, top
            // 600, right 300, bottom 300.
            var bottomSheet = FindViewById(Resource.Id.dealerLocationFinderBottomSheet);
            var mapPadding = bottomSheet.Bottom;
            this.googleMap.SetPadding(mapPadding,mapPadding * 2,mapPadding,mapPadding);
            var latLngBounds = builder.Build();

            // A single dealer produces bounds that collapse to a point, so they are widened before
            // the camera is fitted.
            if (dealerLocationViewModels?.Count < 2)
            {
                latLngBounds = resizeLatLngBounds(builder, latLngBounds);
            }
            
            // The margin is 0 because the map padding set above already keeps markers clear of the
            // edges.
            var cameraUpdate = CameraUpdateFactory.NewLatLngBounds(latLngBounds, 0);
            this.googleMap.MoveCamera(cameraUpdate);

            this.googleMap.SetOnMarkerClickListener(this);
            // Applies the stored selection again now that markers exist.
            SelectDealerLocation(dealerLocationViewModel);
            
            // listen for when the map stops moving and search for dealers at new location
            this.googleMap.SetOnCameraIdleListener(this);
        }

        /// <summary>
        /// Adds two points 500 m from the bounds center at headings of 45 and 215 degrees to a
        /// builder that still holds the original positions. A one-point bounds therefore becomes a
        /// box roughly 1 km across.
        /// </summary>
        private LatLngBounds resizeLatLngBounds(LatLngBounds.Builder builder, LatLngBounds latLng)
        {
            var northEast = SphericalUtil.ComputeOffset(latLng.Center, MIN_BOUND_DISTANCE, NORTH_EAST_DEGREE);
            var southWest = SphericalUtil.ComputeOffset(latLng.Center, MIN_BOUND_DISTANCE, SOUTH_WEST_DEGREE);
            return builder
                .Include(northEast)
                .Include(southWest)
                .Build();
        }
        

        /// <summary>
        /// Runs after every camera move, including those made by ShowLocation and MoveCamera. It
        /// only reports the region and does not start a search.
        /// </summary>
        public void OnCameraIdle()
        {
            if (googleMap == null)
                return;
            
            var center = googleMap.CameraPosition.Target;
            var region = new MapSearchRegion
            {
                Latitude = center.Latitude,
                Longitude = center.Longitude,
                Radius = GetMapVisibleRadius()
            };
            ViewModel?.UserChangeRegionCommand?.Execute(region);
        }

        /// <summary>
        /// Location.DistanceBetween writes the corner-to-corner distance in meters into results[0],
        /// and halving it gives a radius from the center to a corner. For example, a 4000 m
        /// diagonal gives a radius of 2000 m.
        /// </summary>
        private double GetMapVisibleRadius()
        {
            var visibleRegion = googleMap.Projection.VisibleRegion;
            var left = visibleRegion.LatLngBounds.Southwest;
            var right = visibleRegion.LatLngBounds.Northeast;
            float[] results = new float[1];
            Location.DistanceBetween(
                left.Latitude,
                left.Longitude,
                right.Latitude,
                right.Longitude,
                results);
            return results[0] / 2;
        }

        /// <summary>
        /// Only string items are handled. SetQuery with submit set to true raises QueryTextSubmit,
        /// so choosing a history entry runs the same search as typing it.
        /// </summary>
        private async Task SelectionSearchHistoryItem(object selectedItem)
        {
            if (selectedItem is string item)
            {
                searchView.SetQuery(item, true);
            }
        }


        /// <summary>
        /// Holds one marker per dealer, each tagged with its view model. The list is cleared
        /// whenever new dealer data arrives or the map is rebuilt.
        /// </summary>
        private List<Marker> markers = new List<Marker>();

        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in Marker.Tag and View.SetTag, which
        /// take Java objects.
        /// </summary>
        private class LocationMarkerTag : Java.Lang.Object
        {
            public DealerLocationViewModel DealerLocationViewModel;
        }
        
        private class DealerLocationAdapter : MvxAdapter
        {
            public DealerLocationAdapter(Context context, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
            }

            /// <summary>
            /// Dealer rows load HourTextHtml into the web view and color the hours button by
            /// IsVisibleHour: the disabled color while the hours are shown, the primary color while
            /// they are hidden.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is DealerLocationViewModel locationViewModel)
                {
                    var frameControl = (MvxFrameControl)base.GetBindableView(convertView, locationViewModel, parent,
                        Resource.Layout.DealerLocationFinderItem);
                    
                    var webView = frameControl.FindViewById<WebView>(Resource.Id.dealer_finder_item_hours);
                    webView.LoadDataWithBaseURL(null, locationViewModel.HourTextHtml,
                        "text/html", "UTF-8", null);

                    var hoursButton = frameControl.FindViewById<ThemedLinkButton>(Resource.Id.dealer_finder_show_hour);

                    Color hourButtonColor = locationViewModel.IsVisibleHour
                        ? AppColors.ButtonBackgroundDisabledColor.ToNativeColor()
                        : AppColors.PrimaryColor.ToNativeColor();
                    hoursButton.SetTextColor(hourButtonColor);
                    // Removing the handler before adding it stops a recycled row's button from
                    // collecting several handlers.
                    hoursButton.Click -= OnItemClickHandler;
                    hoursButton.Click += OnItemClickHandler;
                    var marker = new LocationMarkerTag {DealerLocationViewModel = locationViewModel};
                    // The tag is replaced on each bind, so a recycled button always refers to the
                    // dealer it now shows.
                    hoursButton.SetTag(Resource.Id.dealer_finder_show_hour, marker);
                    
                    return frameControl;
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.DealerLocationFinderItem);
            }

            /// <summary>
            /// Flips IsVisibleHour and recolors the button using the same color rule as
            /// GetBindableView.
            /// </summary>
            private void OnItemClickHandler(object sender, EventArgs args)
            {
                if (!(sender is ThemedLinkButton button)) return;
                var markerTag = (LocationMarkerTag) button.GetTag(Resource.Id.dealer_finder_show_hour);
                markerTag.DealerLocationViewModel.IsVisibleHour = !markerTag.DealerLocationViewModel.IsVisibleHour;
                Color hourButtonColor = markerTag.DealerLocationViewModel.IsVisibleHour
                    ? AppColors.ButtonBackgroundDisabledColor.ToNativeColor()
                    : AppColors.PrimaryColor.ToNativeColor();
                button.SetTextColor(hourButtonColor);
            }
        }
        
        private ListView ListView;
        private SearchView searchView;
        private GoogleMap googleMap;
        private Button SearchThisAreaButton;
        
        private View searchHistoryContainer;
        /// <summary>
        /// Distance in meters and compass headings in degrees, used by resizeLatLngBounds.
        /// </summary>
        private const int MIN_BOUND_DISTANCE = 500;
        private const int NORTH_EAST_DEGREE = 45;
        private const int SOUTH_WEST_DEGREE = 215;
        private MvxObservableCollection<DealerLocationViewModel> dealerLocationViewModels;
        private DealerLocationViewModel dealerLocationViewModel;
        private bool isUserLocationEnabled;
    }
}
