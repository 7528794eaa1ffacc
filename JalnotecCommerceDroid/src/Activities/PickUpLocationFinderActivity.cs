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
	using Android.OS;
	using Android.Views;
	using Android.Widget;
	using Com.Google.Maps.Android;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
	using MvvmCross.Binding.BindingContext;
	using MvvmCross.Commands;
	using MvvmCross.Platforms.Android.Binding.BindingContext;
	using MvvmCross.Platforms.Android.Binding.Views;
	using MvvmCross.ViewModels;

	/// <summary>
	/// Pick-up warehouses on a map and in a list, with a place search. A tapped row or pin is
	/// selected, and continue closes the screen with the selected warehouse. Single-top with no
	/// history, like the other location finders.
	/// </summary>
	[Activity(Label = "PickUpLocationFinderActivity", MainLauncher = false, Theme = "@style/AppTheme", WindowSoftInputMode = SoftInput.AdjustResize, NoHistory = true, LaunchMode =
	Android.Content.PM.LaunchMode.SingleTop)]
	public class PickUpLocationFinderActivity : BaseActivity<PickUpLocationFinderViewModel>, GoogleMap.IOnMarkerClickListener, IOnMapReadyCallback
	{
		/// <summary>
		/// Used as metres for the single-pin bounds offset and as milliseconds for camera animation.
		/// </summary>
		private const int MinBoundDistance = 500;
		private const int NorthEastDegree = 45;
		private const int SouthWestDegree = 215;

		/// <summary>
		/// Filled only in OnMapReady; an empty list there means pins still need building for the
		/// current warehouses.
		/// </summary>
		private List<Marker> markers = new List<Marker>();

		private MvxListView ListView;
		private MvxAdapter locationAdapter;
		private SearchView searchView;
		private MvxObservableCollection<PickUpLocationViewModel> pickUpLocationViewModels;
		private PickUpLocationViewModel selectedPickUpLocation;
		private GoogleMap googleMap;
		private bool isUserLocationEnabled;
		private EventHandler<AbsListView.ScrollStateChangedEventArgs> scrollStateChangedHandler;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			this.SetContentView(Resource.Layout.PickUpLocationFinder);

			this.searchView = this.FindViewById<SearchView>(Resource.Id.pick_up_location_finder_searchView);
			this.searchView.QueryTextSubmit += this.SearchViewOnQueryTextSubmit;

			this.FindViewById<ImageButton>(Resource.Id.pick_up_location_finder_back_btn).Click += this.BackButtonHandle;
			var continueButton = this.FindViewById<Button>(Resource.Id.pick_up_location_finder_continue_btn);

			this.ListView = this.FindViewById<MvxListView>(Resource.Id.pick_up_location_finder_listView);
			this.locationAdapter = new PickUpLocationAdapter(this, (IMvxAndroidBindingContext)this.BindingContext);
			this.ListView.Adapter = this.locationAdapter;
			this.ListView.ItemClick += this.ListViewOnItemClick;
			// Kept in a field so OnDestroy can detach the same delegate instance.
			this.scrollStateChangedHandler = async (o, args) =>
			{
				await this.ListViewOnScrollStateChanged(o, args);
			};
			this.ListView.ScrollStateChanged += this.scrollStateChangedHandler;

			var set = this.CreateBindingSet<PickUpLocationFinderActivity, PickUpLocationFinderViewModel>();
			set.Bind(this.locationAdapter).For(o => o.ItemsSource).To(vm => vm.PickUpLocationViewModels);
			set.Bind(this).For("PickUpLocationViewModels").To(vm => vm.PickUpLocationViewModels);
			set.Bind(this).For("SelectedPickUpLocation").To(vm => vm.SelectedPickUpLocation);
			set.Bind(this).For("ShouldGetCurrentLocation").To(vm => vm.ShouldGetCurrentLocation);
			set.Bind(this).For("IsUserLocationEnabled").To(vm => vm.IsUserLocationEnabled);
			set.Bind(this).For("SearchBarPlaceholder").To(vm => vm.SearchBarPlaceholder);
			set.Bind(this).For("SearchPlace").To(vm => vm.SearchPlace);
			set.Bind(this).For(x => x.SearchLocationCommand).To(vm => vm.SearchPickUpLocationCommand);
			set.Bind(this).For(x => x.SelectLocationCommand).To(vm => vm.SelectPickUpLocationCommand);
			set.Bind(continueButton).For(b => b.Text).To(vm => vm.ContinueButtonTitle);
			set.Bind(continueButton).For(b => b.Enabled).To(vm => vm.IsContinueEnabled);
			set.Bind(continueButton).To(vm => vm.ChangePickUpLocationCommand);
			set.Apply();
		}

		public MvxAsyncCommand<string> SearchLocationCommand { get; set; }

		public MvxCommand<PickUpLocationViewModel> SelectLocationCommand { get; set; }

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
		/// A new collection drops the old markers and asks for the map again, so OnMapReady
		/// rebuilds pins and bounds.
		/// </summary>
		public MvxObservableCollection<PickUpLocationViewModel> PickUpLocationViewModels
		{
			set
			{
				this.pickUpLocationViewModels = value;
				this.markers.Clear();
				var mapFragment = (SupportMapFragment)this.SupportFragmentManager.FindFragmentById(Resource.Id.map);

				mapFragment.GetMapAsync(this);
			}
		}

		/// <summary>
		/// Stored as well as applied, because markers may not exist yet; OnMapReady selects it
		/// again after building them.
		/// </summary>
		public PickUpLocationViewModel SelectedPickUpLocation
		{
			set
			{
				this.selectedPickUpLocation = value;
				this.SelectLocation(value);
			}
		}

		/// <summary>
		/// The view model loads nothing until it is given a position, so on true the device's last
		/// known position is handed to it. Without a fix nothing is loaded.
		/// </summary>
		public bool ShouldGetCurrentLocation
		{
			set
			{
				if (value) this.LoadAroundUserLocation();
			}
		}

		public GooglePlace SearchPlace
		{
			set
			{
				if (value == null)
				{
					this.searchView.SetQuery(string.Empty, false);
					return;
				}

				this.searchView.SetQuery(value.FormattedName, false);
				// Zoom 12 is a city-level view around the chosen place.
				this.ShowLocation(new LatLng(value.Latitude, value.Longitude), 12);
			}
		}

		public bool IsUserLocationEnabled
		{
			set
			{
				this.isUserLocationEnabled = value;
				// The map may not be ready yet; the stored flag is applied in OnMapReady.
				if (this.googleMap is object) this.googleMap.MyLocationEnabled = value;
			}
		}

		private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			this.SelectLocationCommand?.Execute(this.locationAdapter.GetRawItem(e.Position) as PickUpLocationViewModel);
		}

		/// <summary>
		/// Asks for the next page once the last row is visible; the view model skips the request
		/// while loading or on the last page.
		/// </summary>
		private async Task ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs scrollStateChangedEventArgs)
		{
			var count = this.pickUpLocationViewModels?.Count ?? 0;
			if (count > 0 && this.ListView.LastVisiblePosition == count - 1 && this.ViewModel != null)
			{
				await this.ViewModel.LoadMoreDataCommand.ExecuteAsync();
			}
		}

		private void SearchViewOnQueryTextSubmit(object sender, SearchView.QueryTextSubmitEventArgs queryTextSubmitEventArgs)
		{
			this.DismissKeyboard();
			this.SearchLocationCommand?.Execute(this.searchView.Query);
		}

		private void BackButtonHandle(object sender, EventArgs e)
		{
			this.OnBackPressed();
		}

		public override void OnBackPressed()
		{
			this.ViewModel?.CancelCommand.Execute();
		}

		private async Task LoadAroundUserLocation()
		{
			// The fused provider's last known location is null when no fix is cached.
			var currentLocation = await LocationServices.GetFusedLocationProviderClient(this).GetLastLocationAsync();
			if (currentLocation == null || this.ViewModel == null)
			{
				return;
			}

			this.ViewModel.LatLng = new Tuple<double, double>(currentLocation.Latitude, currentLocation.Longitude);
		}

		private void ShowLocation(LatLng location, float zoom)
		{
			if (this.googleMap == null)
			{
				return;
			}

			var cameraPosition = new CameraPosition.Builder().Target(location).Zoom(zoom).Build();
			this.googleMap.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition), MinBoundDistance, null);
		}

		/// <summary>
		/// Does nothing until markers exist; picks the marker whose tag holds this view model,
		/// opens its info window and zooms to it.
		/// </summary>
		private void SelectLocation(PickUpLocationViewModel pickUpLocationViewModel)
		{
			if (pickUpLocationViewModel == null || this.markers.Count == 0)
			{
				return;
			}

			var marker = this.markers.FirstOrDefault(o => ((LocationMarkerTag)o.Tag).PickUpLocationViewModel == pickUpLocationViewModel);
			if (marker != null)
			{
				marker.ShowInfoWindow();
				this.ShowLocation(marker.Position, 17);
			}
		}

		protected override void OnDestroy()
		{
			this.searchView.QueryTextSubmit -= this.SearchViewOnQueryTextSubmit;
			this.ListView.ItemClick -= this.ListViewOnItemClick;
			this.ListView.ScrollStateChanged -= this.scrollStateChangedHandler;
			base.OnDestroy();
		}

		/// <summary>
		/// Returning true consumes the click, so the map's default centring does not run; untagged
		/// markers fall back to default handling.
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
				this.SelectLocationCommand?.Execute(locationMarkerTag.PickUpLocationViewModel);
				return true;
			}

			return false;
		}

		public void OnMapReady(GoogleMap googleMap)
		{
			this.googleMap = googleMap ?? throw new ArgumentNullException("googleMap object cannot be null.");
			// Every call starts from a blank map, while the marker list is cleared only by the
			// PickUpLocationViewModels setter.
			this.googleMap.Clear();

			if (this.pickUpLocationViewModels is null || this.pickUpLocationViewModels.Count < 1)
			{
				return;
			}

			if (this.markers.Count < 1)
			{
				this.googleMap.UiSettings.MyLocationButtonEnabled = false;
				this.googleMap.MyLocationEnabled = this.isUserLocationEnabled;
				var builder = new LatLngBounds.Builder();
				foreach (var pickUpLocationViewModel in this.pickUpLocationViewModels)
				{
					var markerOptions = new MarkerOptions();
					markerOptions.SetPosition(new LatLng(pickUpLocationViewModel.Warehouse.Latitude, pickUpLocationViewModel.Warehouse.Longitude));
					markerOptions.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.location_icon));
					var marker = this.googleMap.AddMarker(markerOptions);
					marker.Tag = new LocationMarkerTag { PickUpLocationViewModel = pickUpLocationViewModel };
					this.markers.Add(marker);
					builder.Include(markerOptions.Position);
				}

				// Padding is derived from the bottom edge of the list container; the top gets
				// double so pins are not hidden beneath it.
				var padding = this.FindViewById(Resource.Id.pick_up_location_finder_listContainer).Bottom;
				this.googleMap.SetPadding(padding, padding * 2, padding, padding);

				var latLngBounds = builder.Build();

				// A single warehouse gives zero-size bounds; widening them stops the camera
				// zooming fully in.
				if (this.pickUpLocationViewModels.Count < 2)
				{
					latLngBounds = this.ResizeLatLngBounds(builder, latLngBounds);
				}

				// Zero extra padding here because map padding was already set above.
				this.googleMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(latLngBounds, 0));
				this.googleMap.SetOnMarkerClickListener(this);

				this.SelectLocation(this.selectedPickUpLocation);
			}
		}

		private LatLngBounds ResizeLatLngBounds(LatLngBounds.Builder builder, LatLngBounds latLng)
		{
			var northEast = SphericalUtil.ComputeOffset(latLng.Center, MinBoundDistance, NorthEastDegree);
			var southWest = SphericalUtil.ComputeOffset(latLng.Center, MinBoundDistance, SouthWestDegree);

			return builder
				.Include(northEast)
				.Include(southWest)
				.Build();
		}

		/// <summary>
		/// Rows show the pick-up location cell over each warehouse's view model.
		/// </summary>
		private class PickUpLocationAdapter : MvxAdapter
		{
			public PickUpLocationAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
			{
			}

			protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
			{
				return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.pick_up_location_cell);
			}
		}

		/// <summary>
		/// Extends Java.Lang.Object so it can be stored as a marker tag.
		/// </summary>
		private class LocationMarkerTag : Java.Lang.Object
		{
			public PickUpLocationViewModel PickUpLocationViewModel;
		}
	}
}
