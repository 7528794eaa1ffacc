/*
 * Shows service locations as map markers and a bound list, and lets the user search places, pick
 * history entries, jump to their own position and pick a location from either a marker or the
 * list. The view model pushes data through the bound setters below: setting LocationViewModels
 * asks for the map, and OnMapReady then draws one marker per location with coordinates and fits
 * the camera to them. Whenever the camera stops, OnCameraIdle sends the visible centre and radius
 * back as the current search region. The markers list links map pins to view models, so selection
 * only works once OnMapReady has filled it.
 */
namespace Jalnotec.Commerce.Droid.Activities
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Android.App;
	using Android.Content;
	using Android.Gms.Location;
	using Android.Gms.Maps;
	using Android.Gms.Maps.Model;
	using Android.Graphics;
	using Android.Locations;
	using Android.OS;
	using Android.Views;
	using Android.Webkit;
	using Android.Widget;
	using Com.Google.Maps.Android;
	using Jalnotec.Commerce.API.Models;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core;
	using Jalnotec.Commerce.Core.ViewModels;
	using Jalnotec.Commerce.Core.ViewModels.VMI;
	using Jalnotec.Commerce.Core.ViewModels.Widgets;
	using Jalnotec.Commerce.Droid.Adapters;
	using Jalnotec.Commerce.Droid.Helpers;
	using Jalnotec.Commerce.Droid.Utilities;
	using MvvmCross.Base;
	using MvvmCross.Binding.BindingContext;
	using MvvmCross.Commands;
	using MvvmCross.Platforms.Android.Binding.BindingContext;
	using MvvmCross.Platforms.Android.Binding.Views;
	using MvvmCross.Plugin.Color.Platforms.Android;
	using MvvmCross.ViewModels;

	[Activity(Label = "VmiLocationFinderActivity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, NoHistory = true, LaunchMode =
	Android.Content.PM.LaunchMode.SingleTop)]
	public class VmiLocationFinderActivity : BaseActivity<VmiLocationFinderViewModel>, GoogleMap.IOnMarkerClickListener, IOnMapReadyCallback,
		GoogleMap.IOnCameraIdleListener
	{
		/// <summary>
		/// Serves as 500 metres in resizeLatLngBounds and as 500 milliseconds for camera animations
		/// and the delay in ShowUserLocation.
		/// </summary>
		private const int MinBoundDistance = 500;
		private const int NorthEastDegree = 45;
		private const int SouthWestDegree = 215;

		/// <summary>
		/// Each marker's Tag holds a LocationMarkerTag, which SelectLocation and OnMarkerClick use
		/// to map a marker back to its view model.
		/// </summary>
		private List<Marker> markers = new List<Marker>();

		private ListView ListView;
		private SearchView searchView;
		private MvxObservableCollection<CurrentLocationWidgetViewModel> locationViewModels;
		private CurrentLocationWidgetViewModel selectedLocationViewModel;
		private GoogleMap googleMap;
		private bool isUserLocationEnabled;
		private Button SearchThisAreaButton;
		private View searchHistoryContainer;
		/// <summary>
		/// Kept in a field so OnDestroy can remove the same delegate that was added.
		/// </summary>
		private EventHandler<AbsListView.ScrollStateChangedEventArgs> scrollStateChangedHandler;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			this.SetContentView(Resource.Layout.VmiLocationFinder);

			this.searchView = this.FindViewById<SearchView>(Resource.Id.vmi_location_finder_searchView);
			this.searchView.QueryTextSubmit += this.SearchViewOnQueryTextSubmit;
			this.searchView.QueryTextFocusChange += this.SearchViewQueryTextFocusChange;

			this.ListView = (MvxListView)this.FindViewById(Resource.Id.vmi_location_finder_listView);
			this.FindViewById<ImageButton>(Resource.Id.vmi_location_finder_back_btn).Click += this.BackButtonHandle;
			this.SearchThisAreaButton = this.FindViewById<Button>(Resource.Id.vmi_location_finder_searchThisArea_btn);
			this.searchHistoryContainer = this.FindViewById(Resource.Id.vmi_location_finder_searchHistoryContainer);

			var searchHistoryList = (MvxListView)this.FindViewById(Resource.Id.vmi_location_finder_searchHistoryList);
			var searchHistoryAdapter = new LocationSearchHistorySectionListAdapter(this.BaseContext, (IMvxAndroidBindingContext)this.BindingContext)
			{
				OnItemClickCommand = new MvxAsyncCommand<object>(this.SelectionSearchHistoryItem)
			};
			searchHistoryList.OnItemClickListener = searchHistoryAdapter;
			searchHistoryList.Adapter = searchHistoryAdapter;

			// The string targets in For(...) bind to the setter-only properties of the same names
			// declared below.
			var set = this.CreateBindingSet<VmiLocationFinderActivity, VmiLocationFinderViewModel>();
			set.Bind(this).For("LocationViewModels").To(vm => vm.LocationViewModels);
			set.Bind(this).For("ShouldShowUserLocation").To(vm => vm.ShouldShowUserLocation);
			set.Bind(this).For("IsUserLocationEnabled").To(vm => vm.IsUserLocationEnabled);
			set.Bind(this).For("SearchBarPlaceholder").To(vm => vm.SearchBarPlaceholder);
			set.Bind(this).For("SearchPlace").To(vm => vm.SearchPlace);
			set.Bind(this).For(x => x.SearchLocationCommand).To(vm => vm.SearchLocationCommand);
			set.Bind(searchHistoryAdapter).For(o => o.ItemsSource).To(vm => vm.SearchHistoryItems);
			set.Bind(this).For(o => o.SelectLocationOnMapCommand).To(vm => vm.SelectLocationCommand);
			set.Bind(this).For("SelectedLocationViewModel").To(vm => vm.SelectedLocation);
			set.Bind(this).For(x => x.ShowUserLocationCommand).To(vm => vm.ShowUserLocationCommand);
			set.Apply();

			var locationAdapter = new VmiLocationFinderAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
			this.ListView.Adapter = locationAdapter;
			// Once a scroll changes state, the row at LastVisiblePosition is sent to
			// LocationAppearingCommand.
			this.scrollStateChangedHandler = async (o, args) =>
			{
				await this.ListViewOnScrollStateChanged(o, args);
			};
			this.ListView.ScrollStateChanged += this.scrollStateChangedHandler;
		}

		public MvxAsyncCommand ShowUserLocationCommand { get; set; }

		public MvxAsyncCommand SearchThisAreaCommand { get; set; }

		public MvxAsyncCommand<string> SearchLocationCommand { get; set; }

		public MvxCommand<CurrentLocationWidgetViewModel> SelectLocationOnMapCommand { get; set; }

		public string SearchBarPlaceholder
		{
			set
			{
				if (value != null && this.searchView != null)
				{
					this.searchView.SetQueryHint(value);
				}
			}
		}

		/// <summary>
		/// A new collection drops the old marker references and requests the map again, so
		/// OnMapReady redraws every marker from the new list.
		/// </summary>
		public MvxObservableCollection<CurrentLocationWidgetViewModel> LocationViewModels
		{
			set
			{
				this.locationViewModels = value;
				this.markers.Clear();
				var mapFragment = (SupportMapFragment)this.SupportFragmentManager.FindFragmentById(Resource.Id.map);

				mapFragment.GetMapAsync(this);

				// Runs 250 ms after the new list arrives and disables SearchThisAreaButton.
				new Handler().PostDelayed(new Action(() =>
				{
					this.SearchThisAreaButton.Enabled = false;
				}), 250);
			}
		}

		/// <summary>
		/// The value is stored as well, because before the map is ready markers is empty and
		/// SelectLocation returns; OnMapReady then calls SelectLocation again with this stored
		/// value.
		/// </summary>
		public CurrentLocationWidgetViewModel SelectedLocationViewModel
		{
			set
			{
				this.selectedLocationViewModel = value;
				this.SelectLocation(value);
			}
		}

		public bool ShouldGetCurrentLocation
		{
			set
			{
			}
		}

		/// <summary>
		/// A null place clears the search text; otherwise the text shows the place name and the
		/// camera moves there at zoom 12.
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
				var placeLocation = new LatLng(value.Latitude, value.Longitude);
				this.ShowLocation(placeLocation, 12);
			}
		}

		public bool ShouldShowUserLocation
		{
			set
			{
				// ShowUserLocation is started but not awaited, so the setter returns before the
				// location lookup ends.
				if (value) this.ShowUserLocation();
			}
		}

		public bool IsUserLocationEnabled
		{
			set
			{
				this.isUserLocationEnabled = value;
				// The map may not exist yet; OnMapReady applies the stored flag when it first
				// draws markers.
				if (this.googleMap is object) this.googleMap.MyLocationEnabled = value;
			}
		}

		private async Task ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
		{
			if (sender is MvxListView mvxListView && mvxListView.Adapter is object)
			{
				if (this.ViewModel?.ModelList != null)
				{
					var lastPosition = this.ListView.LastVisiblePosition;
					// Guards against -1, which LastVisiblePosition reports when no row is shown,
					// and against positions beyond ModelList.
					if (lastPosition >= 0 && lastPosition < this.ViewModel.ModelList.Count)
					{
						await this.ViewModel.LocationAppearingCommand.ExecuteAsync(this.ViewModel.ModelList[lastPosition]);
					}
				}
			}
		}

		private void SearchViewQueryTextFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			// The history list only shows while the search box has focus.
			this.searchHistoryContainer.Visibility = e.HasFocus ? ViewStates.Visible : ViewStates.Gone;
		}

		private void SearchViewOnQueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs queryTextSubmitEventArgs)
		{
			this.DismissKeyboard();
			this.SearchLocationCommand?.Execute(searchView.Query);
		}

		private void BackButtonHandle(object sender, EventArgs e)
		{
			this.OnBackPressed();
		}

		/// <summary>
		/// While the history is shown, Back clears the query and drops focus, which hides the
		/// history through the focus handler, instead of cancelling the screen.
		/// </summary>
		public override void OnBackPressed()
		{
			if (this.searchHistoryContainer.Visibility == ViewStates.Visible)
			{
				this.searchView.SetQuery(string.Empty, false);
				this.searchView.ClearFocus();
				return;
			}

			this.ViewModel?.CancelCommand.Execute();
		}

		/// <summary>
		/// Moves the camera to the last known device position at zoom 17, waits for the animation,
		/// then sends that point with the visible radius as the search region and starts a search.
		/// </summary>
		private async Task ShowUserLocation()
		{
			// Get current location
			var currentLocation = await this.GetCurrentUserLocation();
			if (currentLocation == null)
			{
				return;
			}

			// Show location on map
			this.ShowLocation(currentLocation, 17);

			// Delay to get map visible region
			await Task.Delay(MinBoundDistance);

			var region = new MapSearchRegion
			{
				Latitude = currentLocation.Latitude,
				Longitude = currentLocation.Longitude,
				Radius = this.GetMapVisibleRadius()
			};
			this.ViewModel?.UserChangeRegionCommand?.Execute(region);
			this.ViewModel?.SearchThisAreaCommand?.Execute();
		}

		private async Task<LatLng> GetCurrentUserLocation()
		{
			// The last cached position can be null, for example when no fix has been recorded;
			// callers then skip the camera move.
			var currentLocation = await LocationServices.GetFusedLocationProviderClient(this).GetLastLocationAsync();
			if (currentLocation == null)
			{
				return null;
			}
			var lat = currentLocation.Latitude;
			var lng = currentLocation.Longitude;
			return new LatLng(lat, lng);
		}

		private void ShowLocation(LatLng location, float zoom)
		{
			var cameraPosition = new CameraPosition.Builder().Target(location).Zoom(zoom).Build();
			// The camera animates for 500 ms, the same value as MinBoundDistance.
			this.googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition), MinBoundDistance, null);
		}

		private void SelectLocation(CurrentLocationWidgetViewModel locationViewModel)
		{
			if (locationViewModel == null)
			{
				return;
			}

			if (this.markers.Count == 0)
			{
				return;
			}

			// Matches by view model reference, so only a marker built from this exact instance is
			// found.
			var searchResults = this.markers.Where(o => ((LocationMarkerTag)o.Tag).LocationViewModel == locationViewModel);
			if (searchResults.Count() > 0)
			{
				var marker = searchResults.First();
				if (marker != null)
				{
					marker.ShowInfoWindow();
					this.ShowLocation(marker.Position, 17);
				}
			}
		}

		protected override void OnDestroy()
		{
			this.searchView.QueryTextSubmit -= this.SearchViewOnQueryTextSubmit;
			this.ListView.ScrollStateChanged -= this.scrollStateChangedHandler;
			base.OnDestroy();
		}

		/// <summary>
		/// Returning true consumes the click, so the map skips its default camera move; the info
		/// window is shown by hand and the view model gets the selection.
		/// </summary>
		public bool OnMarkerClick(Marker marker)
		{
			if (marker is null)
			{
				throw new ArgumentNullException("marker object cannot be null.");
			}

			if (marker.Tag is LocationMarkerTag locationMarkerTag)
			{
				marker.ShowInfoWindow();
				this.SelectLocationOnMapCommand?.Execute(locationMarkerTag.LocationViewModel);
				return true;
			}

			return false;
		}

		public void OnMapReady(GoogleMap googleMap)
		{
			// The map is cleared on every callback, so markers from an earlier list never stay on
			// screen.
			this.googleMap = googleMap ?? throw new ArgumentNullException("googleMap object cannot be null.");
			this.googleMap.Clear();

			// STATES: first load (else) - locationVM is null
			if (this.locationViewModels is null || this.locationViewModels.Count < 1)
			{
				return;
			}

			// STATES: first init (self) - markerOptions is empty
			if (this.markers.Count < 1)
			{
				this.googleMap.UiSettings.MyLocationButtonEnabled = false; // disable camera focus button
				this.googleMap.MyLocationEnabled = this.isUserLocationEnabled;
				// Clear current map markers
				this.markers.Clear();
				var builder = new LatLngBounds.Builder();
				foreach (var locationViewModel in this.locationViewModels)
				{
					// Locations without coordinates get no marker, yet they still count toward
					// locationViewModels.Count below.
					if (locationViewModel.LatLong == null)
						continue;

					var markerOptions = new MarkerOptions();
					markerOptions.SetPosition(new LatLng(locationViewModel.LatLong.Latitude, locationViewModel.LatLong.Longitude));
					markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.vmi_location_normal));
					var marker = this.googleMap.AddMarker(markerOptions); // add to map
					marker.Tag = new LocationMarkerTag { LocationViewModel = locationViewModel };
					this.markers.Add(marker); // add to marker options
					builder.Include(markerOptions.Position);
				}

				// Uses the container's bottom edge as padding; a bottom of 100 px gives left 100,
				// top 200, right 100, bottom 100.
				var paddingBottom = FindViewById(Resource.Id.vmi_location_finder_budingContainer).Bottom;
				this.googleMap.SetPadding(paddingBottom, paddingBottom * 2, paddingBottom, paddingBottom);

				// With no placeable markers there are no bounds to build, so only the idle
				// listener is set.
				if (this.markers.Count < 1)
				{
					this.googleMap.SetOnCameraIdleListener(this);
					return;
				}

				var latLngBound = builder.Build();

				// If there is only one location, increase the bounds size
				if (this.locationViewModels?.Count < 2)
				{
					latLngBound = this.resizeLatLngBounds(builder, latLngBound);
				}

				// Padding here is 0 because the map padding set above already frames the markers.
				var cu = CameraUpdateFactory.NewLatLngBounds(latLngBound, 0);
				this.googleMap.MoveCamera(cu);

				this.googleMap.SetOnMarkerClickListener(this);

				// Auto focus on selected location
				this.SelectLocation(this.selectedLocationViewModel);
			}

			this.googleMap.SetOnCameraIdleListener(this);
		}

		/// <summary>
		/// Adds points 500 m from the centre at headings 45° and 215°, so a single-point bound
		/// becomes roughly a 1 km diagonal box.
		/// </summary>
		private LatLngBounds resizeLatLngBounds(LatLngBounds.Builder builder, LatLngBounds latLng)
		{
			var northEast = SphericalUtil.ComputeOffset(latLng.Center, MinBoundDistance, NorthEastDegree);
			var southWest = SphericalUtil.ComputeOffset(latLng.Center, MinBoundDistance, SouthWestDegree);

			return builder
				.Include(northEast)
				.Include(southWest)
				.Build();
		}

		/// <summary>
		/// Each time the camera settles, the new centre and radius become the view model's search
		/// region; a search is not started here.
		/// </summary>
		public void OnCameraIdle()
		{
			if (this.googleMap is null)
			{
				return;
			}
			var target = this.googleMap.CameraPosition.Target;
			var region = new MapSearchRegion
			{
				Latitude = target.Latitude,
				Longitude = target.Longitude,
				Radius = this.GetMapVisibleRadius()
			};
			this.ViewModel?.UserChangeRegionCommand?.Execute(region);
		}

		/// <summary>
		/// Returns half the distance in metres between the southwest and northeast corners of the
		/// visible bounds, which is half the diagonal, not the width.
		/// </summary>
		private double GetMapVisibleRadius()
		{
			var visibleRegion = this.googleMap.Projection.VisibleRegion;
			var farLeft = visibleRegion.LatLngBounds.Southwest;
			var farRight = visibleRegion.LatLngBounds.Northeast;

			var distanceWidth = new float[1];
			Location.DistanceBetween(farLeft.Latitude, farLeft.Longitude, farRight.Latitude, farRight.Longitude, distanceWidth);

			return distanceWidth[0] / 2;
		}

		private async Task SelectionSearchHistoryItem(object selectedItem)
		{
			if (selectedItem is string text)
			{
				// Submitting with true raises QueryTextSubmit, which runs SearchLocationCommand
				// with this text.
				this.searchView.SetQuery(text, true);
				return;
			}
		}

		private class VmiLocationFinderAdapter : MvxAdapter
		{
			public VmiLocationFinderAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
			{
			}

			/// <summary>
			/// Every row uses the VmiLocationItem layout; the hours web view and toggle button are
			/// only set up when HourTextHtml has content.
			/// </summary>
			protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
			{
				if (dataContext is CurrentLocationWidgetViewModel currentLocationWidgetViewModel)
				{
					var bindableView = (MvxFrameControl)base.GetBindableView(convertView, currentLocationWidgetViewModel, parent, Resource.Layout.VmiLocationItem);
					if (!string.IsNullOrEmpty(currentLocationWidgetViewModel.HourTextHtml))
					{
						var hourText = bindableView.FindViewById<WebView>(Resource.Id.vmi_location_item_hour_text);
						var btnHoursText = bindableView.FindViewById<ThemedLinkButton>(Resource.Id.vmi_location_item_showHours_btn);
						// The button shows the disabled colour while hours are shown and the
						// primary colour while they are hidden.
						var textColorAfterClicked = currentLocationWidgetViewModel.IsVisibleHour ? AppColors.ButtonBackgroundDisabledColor.ToNativeColor() : AppColors.PrimaryColor.ToNativeColor();
						hourText.LoadDataWithBaseURL(null, currentLocationWidgetViewModel.HourTextHtml, "text/html", "UTF-8", null);
						btnHoursText.SetTextColor(textColorAfterClicked);
						// Removing before adding keeps a recycled row view from collecting more
						// than one click handler.
						btnHoursText.Click -= this.OnItemClickHandler;
						btnHoursText.Click += this.OnItemClickHandler;

						var tag = new LocationMarkerTag
						{
							LocationViewModel = currentLocationWidgetViewModel
						};
						// The tag is keyed by the button's own id and later read by
						// OnItemClickHandler to reach the row's view model.
						btnHoursText.SetTag(Resource.Id.vmi_location_item_showHours_btn, tag);
					}

					return bindableView;
				}
				return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.VmiLocationItem);
			}

			private void OnItemClickHandler(object sender, EventArgs args)
			{
				if (sender is ThemedLinkButton btn)
				{
					var tagValue = (LocationMarkerTag)btn.GetTag(Resource.Id.vmi_location_item_showHours_btn);
					// Toggling IsVisibleHour flips the flag and recolours the button at once, with
					// the same colour rule as GetBindableView.
					tagValue.LocationViewModel.IsVisibleHour = !tagValue.LocationViewModel.IsVisibleHour;
					var textColorAfterClicked = tagValue.LocationViewModel.IsVisibleHour ? AppColors.ButtonBackgroundDisabledColor.ToNativeColor() : AppColors.PrimaryColor.ToNativeColor();
					btn.SetTextColor(textColorAfterClicked);
				}
			}
		}

		/// <summary>
		/// Derives from Java.Lang.Object so it can be stored as a Marker tag and as a keyed View
		/// tag.
		/// </summary>
		private class LocationMarkerTag : Java.Lang.Object
		{
			public CurrentLocationWidgetViewModel LocationViewModel;
		}
	}
}
